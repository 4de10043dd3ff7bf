using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// Service helps save/get passwords securely to the local storage
    /// </summary>
    public class SecureSevice
    {
        #region Private fields

        /// <summary>
        /// File name in isolated storage. Different NamePrefix values keep separate login files.
        /// </summary>
        private static readonly string _fileName = "ApiData412131" + ConfigurationManager.AppSettings["NamePrefix"];

        #endregion Private fields

        #region Safe store/get

        /// <summary>
        /// Saves login model to the local storage safely
        /// </summary>
        /// <param name="loginModel">The login to keep; null leaves the file empty.</param>
        public static void SafeSave(LoginModel loginModel)
        {
            IoService.CkeckFreeSpace();

            try
            {
                // Store scoped to the user, domain and assembly, so other users and other
                // assemblies cannot open this file.
                using (IsolatedStorageFile store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null))
                // FileMode.Create truncates the file, so saving null leaves it empty and SafeLoad
                // then returns null.
                using (var writer = new StreamWriter(new IsolatedStorageFileStream(_fileName, FileMode.Create, store)))
                {
                    if (loginModel != null)
                        writer.WriteLine(Protect(JsonConvert.SerializeObject(loginModel)));

                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "unhandled exception");
            }
        }

        /// <summary>
        /// Gets login model from local storage safely
        /// </summary>
        /// <returns></returns>
        public static LoginModel SafeLoad()
        {
            var lines = new List<string>();
            try
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null);

                // OpenOrCreate lets the first run read an empty file instead of throwing.
                using (StreamReader reader = new StreamReader(new IsolatedStorageFileStream(_fileName, FileMode.OpenOrCreate, store)))
                {
                    while (!reader.EndOfStream)
                        lines.Add(reader.ReadLine());

                    reader.Dispose();
                    reader.Close();
                }
                store.Dispose();
                store.Close();


                var line = lines.FirstOrDefault();

                // An empty file has no lines and gives null, not an empty model.
                return line != null ? JsonConvert.DeserializeObject<LoginModel>(Unprotect(line)) : null;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "unhandled exception");
            }

            return null;
        }

        /// <summary>
        /// Delete saved login file
        /// </summary>
        public static void Delete()
        {
            var retry = 2;
            while (retry > 0)
            {
                try
                {
                    IsolatedStorageFile store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null);
                    // DeleteFile throws when the file is missing, so that case uses up both
                    // attempts and logs two warnings.
                    store.DeleteFile(_fileName);
                    retry = 0;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Can't delete isolated storage file");
                    retry--;
                }
            }
        }

        /// <summary>
        /// The login line is encrypted for the current Windows user (DPAPI), so the password and
        /// the token cannot be read from the file.
        /// </summary>
        private static string Protect(string line) =>
            Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(line), null, DataProtectionScope.CurrentUser));

        /// <summary>
        /// A line saved before encryption is plain JSON and is read as it is.
        /// </summary>
        private static string Unprotect(string line) =>
            line.StartsWith("{") ? line : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(line), null, DataProtectionScope.CurrentUser));

        #endregion Safe store/get

        #region Nested type: LoginModel

        /// <summary>
        /// Represents a login model
        /// </summary>
        public class LoginModel
        {
            /// <summary>
            /// Gets or sets login or email
            /// </summary>
            public string Login { get; set; }

            public string TokenV2 { get; set; }

            /// <summary>
            /// Gets or sets password
            /// </summary>
            public string Password { get; set; }

            public bool Remember { get; set; }

            public DateTime? ExpiresDateV2 { get; set; }
        }

        #endregion Nested type: LoginModel
    }
}
