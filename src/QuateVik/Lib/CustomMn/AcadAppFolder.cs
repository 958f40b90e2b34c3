/*
 * Builds paths to two JSON files in a MergeSheets folder under the QuateVik root folder.
 */
using RvtSheetsToDWG.Resources;
using System.IO;

namespace QuateVik.Lib.CustomMn
{
    public class AcadAppFolder : AppFolder
    {
        /// <summary>
        /// Initialized before the paths below, in textual order; CreateDirectory leaves an existing
        /// folder as it is.
        /// </summary>
        private static readonly DirectoryInfo acaDirectoryInfo = Directory.CreateDirectory(Path.Combine(RootFolder.QuateVikFolder.FullName, "MergeSheets"));

        public static string AcadCmd = Path.Combine(acaDirectoryInfo.FullName, "AutoAcadCmd.json");
        public static string PrinterSettings = Path.Combine(acaDirectoryInfo.FullName, "PrinterSettings.json");
    }
}
