/*
 * Shows usage-driven prompts built on the inherited spreadsheet and JSON helpers. CheckVersion
 * reports usage to a spreadsheet and swallows any failure, so the command always carries on.
 * RateUs and CheckNewVersion are gated on the persisted run counter, which must already have been
 * loaded. CheckNewVersion compares digit-only forms of the local and online version strings.
 */
using AboutMe.Lib;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System;
using System.Linq;

namespace QuateVik
{
    public class CheckVersionCmd : GetWebContent
    {
        public static  void CheckVersion()
        {
            try
            {
                try { SendData(); } catch (Exception) { }
            }
            catch (Exception)
            { return ; }
        }

        private static void RateUs()
        { 
            // The prompt is due every third run from the ninth on: counts 9, 12 and 15 pass, while
            // 10 and 6 do not.
            if (!DoNotShowAgain && CountQuatevik >= 9 && CountQuatevik % 3 == 0)
            {
                string message = "Please take a moment to rate us\nIf you like our works, please rate 5 stars: ☆☆☆☆☆\nIt helps us a lot. Thank you!";
                WriteJson();
            }
        }
        private static void CheckNewVersion()
        {
            if (CountQuatevik >= 6 && CountQuatevik % 2 == 0)
            {
                // All digits are concatenated, so the appended build suffix's digits count too; a
                // string with no digits makes int.Parse throw.
                string result = new string(InitializeUtils.AssemVersion.Where(c => char.IsNumber(c)).ToArray());
                int currentVersion = int.Parse(result);
                bool isSuccess = true;
                // The sheets client has to exist before ReadSheet runs; in the app's row, column
                // index 2 holds the online version and index 5 the notice.
                Init();
                string version = ReadSheet(2);
                string notice = ReadSheet(5);
                int currentVersionOnline = int.Parse(new string(version.Where(c => char.IsNumber(c)).ToArray()));
                // The online value must be strictly greater than the local one, so equal digit
                // strings give no notice.
                if (currentVersionOnline > currentVersion)
                {
                   
                    string Developer = InitializeUtils.AssemPrd;
                    string message = "The App: " + _getAppName() + " has a new version.\nCurrent Version: " + InitializeUtils.AssemVersion + "\n\nNew Version: " + version
                        + "\n>>-UPDATE INFORMATION-<<\n" + notice;
                }
            }
        }
    }
}
