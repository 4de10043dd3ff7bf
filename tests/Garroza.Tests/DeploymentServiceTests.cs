/*
 * Integration tests of DeploymentService's update check and install against a release folder
 * written into a unique temporary folder. WriteFeed builds one full package with the program under
 * lib/net48, plus a RELEASES line giving its SHA1, name and size. Each test passes a feed path and
 * a root folder to CheckUpdate and TryUpdate, and Dispose removes the whole temporary folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Ralleza.Windows.Core.Services;
using Xunit;

namespace Garroza.Tests
{
    public class DeploymentServiceTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance keeps tests from sharing folders.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "garroza-deploy-" + Guid.NewGuid().ToString("N"));
        private string Feed => Path.Combine(_folder, "Releases");
        private string Root => Path.Combine(_folder, "Root");

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>
        /// A release folder as the program's build publishes it: one full package whose
        /// lib/net48 holds the program, listed in RELEASES by SHA1, name and size.
        /// </summary>
        private void WriteFeed(string version)
        {
            // The content is built in a scratch folder, zipped into the feed and then removed, so
            // the package holds only the program file.
            var content = Path.Combine(_folder, "package");
            Directory.CreateDirectory(Path.Combine(content, "lib", "net48"));
            File.WriteAllText(Path.Combine(content, "lib", "net48", "Garroza.exe"), "program " + version);
            Directory.CreateDirectory(Feed);

            var name = $"Garroza-{version}-full.nupkg";
            var package = Path.Combine(Feed, name);
            ZipFile.CreateFromDirectory(content, package);
            Directory.Delete(content, true);

            string sha1;
            using (var stream = File.OpenRead(package))
            using (var hash = SHA1.Create())
            {
                // The hash is upper-case hex with the dashes removed, the form the RELEASES line
                // carries.
                sha1 = BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", string.Empty);
            }
            // The size is the package's exact byte length after zipping.
            File.WriteAllText(Path.Combine(Feed, "RELEASES"), $"{sha1} {name} {new FileInfo(package).Length}\r\n");
        }

        [Fact]
        public async Task A_newer_release_in_the_feed_is_found_and_installed_into_its_app_folder()
        {
            // The test expects 99.2.3 to be newer than the version of the running build.
            WriteFeed("99.2.3");
            // Relative to the root folder (Root\<application name>), as App.config's ..\Releases is.
            var feed = Path.Combine("..", "..", "Releases");

            Assert.True(await DeploymentService.CheckUpdate(feed, Root));
            await DeploymentService.TryUpdate(feed, Root);

            // The search goes to any depth because the app folder lands below an application-named
            // folder inside Root, not in Root itself.
            var appFolder = Directory.GetDirectories(Root, "app-*", SearchOption.AllDirectories).Single();
            Assert.Equal("app-99.2.3", Path.GetFileName(appFolder));
        }

        [Fact]
        public async Task A_feed_holding_the_running_version_offers_no_update()
        {
            // Feeds name three-part versions; the assembly's has four.
            WriteFeed(DeploymentService.GetPublishedVersion().ToString(3));

            Assert.False(await DeploymentService.CheckUpdate(Feed, Root));
            await DeploymentService.TryUpdate(Feed, Root);

            // Because no update was found, TryUpdate must not even create Root.
            Assert.False(Directory.Exists(Root));
        }

        [Fact]
        public async Task A_missing_release_folder_is_an_error_rather_than_no_update()
        {
            // A missing release folder must surface as an IOException or a subtype of it, not as a
            // false result.
            await Assert.ThrowsAnyAsync<IOException>(() => DeploymentService.CheckUpdate(Feed, Root));
        }
    }
}
