/*
 * Builds a folder tree under the user's Documents folder and exposes paths inside it through
 * static fields. Directory.CreateDirectory creates each folder when it is missing and otherwise
 * just returns it. These fields are set when their class is first used. The subclasses add
 * license, per-application and language paths on top of the base folders.
 */
using System;
using System.IO;
using System.Reflection;

namespace RvtSheetsToDWG.Resources
{
    public class RootFolder
    {
        protected static readonly string DocumentFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        protected static readonly DirectoryInfo QuateVikFolder = Directory.CreateDirectory(Path.Combine(DocumentFolder, "QuateVikRevit"));

        protected static DirectoryInfo AboutDirectoryInfo = Directory.CreateDirectory(Path.Combine(QuateVikFolder.FullName, "About"));

        /// <summary>
        /// The title comes from the AssemblyTitle attribute. Without that attribute, this line
        /// throws a NullReferenceException during type initialization.
        /// </summary>
        protected static string AppName = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title;

        protected static DirectoryInfo LanguageFolder = Directory.CreateDirectory(Path.Combine(QuateVikFolder.FullName, "Language"));
    }

    public class LicenseFolders : RootFolder
    {
        public static readonly DirectoryInfo LicenseFolder = Directory.CreateDirectory(Path.Combine(AboutDirectoryInfo.FullName, QuateVik.InitializeUtils.AppId));

        /// <summary>
        /// Only the path is built here; the file itself is not created.
        /// </summary>
        public static string LicenseFile = Path.Combine(LicenseFolder.FullName, "VNkey.json");

        public static string GeneralLicense = Path.Combine(AboutDirectoryInfo.FullName, "appId.json");

        public static string ActivateOffline = Path.Combine(LicenseFolder.FullName, "VNPeace.json");
    }

    public class AppFolder : LicenseFolders
    {
        public static DirectoryInfo AppFolderInfo = Directory.CreateDirectory(Path.Combine(QuateVikFolder.FullName, AppName));
        public static string RateUsFile = Path.Combine(AppFolderInfo.FullName, "rateus.json");
    }

    public class LanguageFolderClass : RootFolder
    {
        public static string LanguageJson = Path.Combine(LanguageFolder.FullName, "language.json");
    }
}
