/*
 * Builds settings and license file paths under Documents\QuateVikRevit through a chain of classes
 * that share static fields: RootFolder, then LicenseFolders, AppFolder, AcadAppFolder and
 * ClearContentSaveFiles, with LanguageFolderClass deriving straight from RootFolder. Most folders
 * are created by Directory.CreateDirectory in static initializers, which does not fail if they
 * already exist. File paths are only combined and never created here. ClearContentSaveFiles is
 * used for its constructor, which resets the stored rate-us and license state.
 */
using System;
using System.IO;
using System.Reflection;

namespace LanvoRo.Resources
{
    /// <summary>
    /// Settings JSON paths under Documents\QuateVikRevit\MergeSheets. The folder is created on first
    /// use of the class's statics.
    /// </summary>
    public class AcadAppFolder : AppFolder
    {
        /// <summary>
        /// Reading QuateVikFolder here starts RootFolder's static initialization, so the parent
        /// folder exists before this subfolder is created.
        /// </summary>
        private static readonly DirectoryInfo acaDirectoryInfo =
            Directory.CreateDirectory(Path.Combine(QuateVikFolder.FullName, "MergeSheets"));

        public static string AcadCmd = Path.Combine(acaDirectoryInfo.FullName, "AutoAcadCmd.json");
        public static string OleCmd = Path.Combine(acaDirectoryInfo.FullName, "OleCmd.json");
        public static string PrinterSettings = Path.Combine(acaDirectoryInfo.FullName, "PrinterSettings.json");
    }

    public class ClearContentSaveFiles : AcadAppFolder
    {
        public ClearContentSaveFiles()
        {
            try
            {
                // The rate-us file is emptied but kept, while the license file is deleted. If
                // emptying throws, the delete is skipped and only the message box shows the error.
                ClearContent(RateUsFile);
                if (File.Exists(LicenseFile))
                    File.Delete(LicenseFile);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, string.Empty, System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void ClearContent(string path)
        {
            if (File.Exists(path))
                File.WriteAllText(path, string.Empty);
        }
    }

    public class RootFolder
    {
        /// <summary>
        /// Static fields initialize in source order, so DocumentFolder and QuateVikFolder must stay
        /// above the fields that combine them.
        /// </summary>
        protected static readonly string DocumentFolder =
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        protected static readonly DirectoryInfo QuateVikFolder =
            Directory.CreateDirectory(Path.Combine(DocumentFolder, "QuateVikRevit"));

        protected static DirectoryInfo AboutDirectoryInfo = Directory.CreateDirectory(
            Path.Combine(QuateVikFolder.FullName, "About"));

        /// <summary>
        /// Names the per-application folder that AppFolderInfo creates.
        /// </summary>
        protected static string AppName = Assembly.GetCallingAssembly().GetName().Name;

        protected static DirectoryInfo LanguageFolder =
            Directory.CreateDirectory(Path.Combine(QuateVikFolder.FullName, "Language"));
    }

    public class LicenseFolders : RootFolder
    {
        public static readonly DirectoryInfo LicenseFolder =
            Directory.CreateDirectory(Path.Combine(AboutDirectoryInfo.FullName, Auth.InitializeUtils.AppId));

        public static string LicenseFile = Path.Combine(LicenseFolder.FullName, "VNkey.json");
        public static string GeneralLicense = Path.Combine(AboutDirectoryInfo.FullName, "appId.json");
        public static string ActivateOffline = Path.Combine(LicenseFolder.FullName, "VNPeace10.json");
    }

    public class AppFolder : LicenseFolders
    {
        public static DirectoryInfo AppFolderInfo =
            Directory.CreateDirectory(Path.Combine(QuateVikFolder.FullName, AppName));

        public static string RateUsFile = Path.Combine(AppFolderInfo.FullName, "rateus.json");
    }

    public class LanguageFolderClass : RootFolder
    {
        /// <summary>
        /// Only the path is built, and language.json itself is not created.
        /// </summary>
        public static string LanguageJson =
            Path.Combine(LanguageFolder.FullName, "language.json");
    }
}
