/*
 * Builds per-app license paths under the About folder; AppIdFolder creates the folder when
 * missing, so AppLicenseFile always points into an existing folder.
 */
using System.IO;

namespace AboutMe.Lib
{
    public class LicenseFolders : RootFolder
    {
        public static DirectoryInfo AppIdFolder(string appId)
        {
            return Directory.CreateDirectory(Path.Combine(AboutDirectoryInfo.FullName, appId));
        }

        public static string AppLicenseFile(string appId)
        {
            return Path.Combine(AppIdFolder(appId).FullName, "VNkey.json");
        }

        /// <summary>
        /// Static, computed once when the type is first used.
        /// </summary>
        public static string GeneralLicense = Path.Combine(AboutDirectoryInfo.FullName, "appId.json");
    }
}
