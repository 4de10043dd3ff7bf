using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Squirrel;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// The program's version and its updates, through Squirrel's UpdateManager on the release
    /// folder that App.config's ApplicationRepository names.
    /// </summary>
    public static class DeploymentService
    {
        /// <summary>
        /// The installed version (the app-x.y.z folder the program runs from), else the assembly's.
        /// Never throws: the App constructor calls it before the logger exists.
        /// </summary>
        public static Version GetPublishedVersion()
        {
            try
            {
                using var manager = new UpdateManager(ConfigurationManager.AppSettings["ApplicationRepository"]);
                var installed = manager.CurrentlyInstalledVersion();
                if (installed != null)
                {
                    return installed;
                }
            }
            catch
            {
                // Falls back to the assembly's version below.
            }

            return typeof(DeploymentService).Assembly.GetName().Version;
        }

        /// <summary>
        /// True when the release folder holds a release newer than GetPublishedVersion. Failures
        /// are logged and rethrown, so callers can tell them from "no update".
        /// </summary>
        public static Task<bool> CheckUpdate() => CheckUpdate(ConfigurationManager.AppSettings["ApplicationRepository"], null);

        /// <summary>
        /// Installs the newer release CheckUpdate finds. Failures are logged and rethrown, so
        /// callers don't report a successful update.
        /// </summary>
        public static Task TryUpdate() => TryUpdate(ConfigurationManager.AppSettings["ApplicationRepository"], null);

        /// <summary>
        /// rootDirectory is UpdateManager's (the folder above RootAppDirectory); null for the default.
        /// </summary>
        internal static async Task<bool> CheckUpdate(string repository, string rootDirectory)
        {
            try
            {
                using var manager = new UpdateManager(repository, null, rootDirectory);
                var updateInfo = await manager.CheckForUpdate().ConfigureAwait(false);
                var isNewer = IsNewer(updateInfo);
                if (isNewer)
                {
                    Log.Information("Update {Newest} found in {Repository}; running {Current}",
                        updateInfo.FutureReleaseEntry.Version, repository, GetPublishedVersion());
                }

                return isNewer;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to check for updates in {Repository}", repository);
                throw;
            }
        }

        internal static async Task TryUpdate(string repository, string rootDirectory)
        {
            try
            {
                using var manager = new UpdateManager(repository, null, rootDirectory);
                var updateInfo = await manager.CheckForUpdate().ConfigureAwait(false);
                if (!IsNewer(updateInfo))
                {
                    Log.Information("No newer release to apply in {Repository}", repository);
                    return;
                }

                var appFolder = await manager.ApplyReleases(updateInfo).ConfigureAwait(false);

                Log.Information("Update {Version} applied to {Folder}", updateInfo.FutureReleaseEntry.Version, appFolder);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to apply the update from {Repository}", repository);
                throw;
            }
        }

        /// <summary>
        /// Versions are compared with missing parts as 0, so a feed's 1.0.0 equals the assembly's
        /// 1.0.0.0.
        /// </summary>
        private static bool IsNewer(UpdateInfo updateInfo)
        {
            return updateInfo.FutureReleaseEntry != null
                   && updateInfo.ReleasesToApply.Any()
                   && Normalize(updateInfo.FutureReleaseEntry.Version) > Normalize(GetPublishedVersion());
        }

        private static Version Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }
    }
}
