/*
 * Holds fixed paths for the LanvoRo ribbon: the folder of this assembly, its Resources and
 * Settings subfolders, a window icon loaded from Resources, and a per-caller folder under
 * Documents\QuateVikRevit. A static helper replaces a fixed set of characters in a string.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;

namespace LanvoRo.Resources
{
    public class MNConstraint
    {
        public string RibbonName;
        public string ContentsFolder;
        public string ResourcesFolder;
        public string Settings;
        public string DocAppFolder;
        public BitmapImage IconWindow;

        /// <summary>
        /// Resource and Settings paths are relative to this assembly's folder. DocAppFolder is
        /// created under Documents\QuateVikRevit if it is missing.
        /// </summary>
        public MNConstraint()
        {
            RibbonName = "LanvoRo";
            ContentsFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            ResourcesFolder = Path.Combine(ContentsFolder, "Resources");
            Settings = Path.Combine(ContentsFolder, "Settings");
            IconWindow = new BitmapImage(new Uri(Path.Combine(ResourcesFolder, "About.ico"), UriKind.Absolute));
            var myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // GetCallingAssembly gives the assembly whose code called this constructor, so callers
            // from different assemblies get different DocAppFolder paths.
            var assemblyName = Assembly.GetCallingAssembly().GetName().Name;
            var folderInfo = Directory.CreateDirectory(Path.Combine(myDocuments, "QuateVikRevit", assemblyName));
            // Path.Combine with a single argument returns it unchanged.
            DocAppFolder = Path.Combine(folderInfo.FullName);
        }

        public static string RemoveSpecialChars(string mainString, string replaceChar)
        {
            // Each of @ & ' ( ) / < > # is replaced separately, and spaces are kept. For example
            // "A&B (1)" with "_" becomes "A_B _1_".
            return Regex.Replace(mainString, @"(@|&|'|\(|\)|/|<|>|#)", replaceChar);
        }
    }
}
