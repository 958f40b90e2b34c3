/*
 * Holds static state shared across the add-in: a run counter and two flags kept in rateus.json, a
 * donate status file, and a Google Sheets client built from a service-account credential file.
 * ReadJson loads the counter and flags into static fields, callers change them in memory, and
 * WriteJson saves them. A caller that writes without reading first overwrites the file with
 * whatever the fields hold. The sheet readers use service, so Init must run before them; ReadSheet
 * and CheckDonateInfo each match rows on AppId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Windows.Forms;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Sheets.v4;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;

using Newtonsoft.Json;
using LanvoRo.Auth;
using MNConstraint = LanvoRo.Resources.MNConstraint;
using System.Net;

namespace QuateVik
{
    public class GetWebContent : InitializeUtils
    {
        /// <summary>
        /// Supplies ContentsFolder for the credential file and DocAppFolder for rateus.json.
        /// </summary>
        readonly static MNConstraint mlaConstraint = new MNConstraint();
        protected static readonly string[] Scopes = { SheetsService.Scope.Spreadsheets };
        protected static readonly string ApplicationName = "Submit Comment";
        protected static readonly string sheet = "AppList";
        protected static readonly string SpreadsheetId = "YOUR_SPREADSHEET_ID";
        /// <summary>
        /// Null until Init runs; ReadSheet uses it without a check, and CheckDonateInfo's catch
        /// turns its absence into false.
        /// </summary>
        protected static SheetsService service;
        /// <summary>
        /// Mirrors rateus.json, so the value only means something after ReadJson has run.
        /// </summary>
        public static int CountQuatevik;
        public static bool DoNotShowAgain;
        /// <summary>
        /// Set again on any day outside the warning days, so that the next warning day shows its
        /// message once.
        /// </summary>
        public static bool ShowOneTime;
        
        /// <summary>
        /// Sent as the last argument of every SendData call until something replaces it.
        /// </summary>
        public static string ReportError = "No Error ♥";
        public static string CommandName = "";
        protected static void SendData()
        {
            // Sends the user name, the online id, the AutoCAD year, the app name joined with the
            // version, and the current error text.
            SpreadSheetConnector.GetDataSheet(UserName, LoginUserId, AcadVersion(), _getAppName() + "-" + AssemVersion, ReportError);
        }
        protected static string _getAppName()
        {
            // A title "Tool" with CommandName "RUN" gives "Tool/ RUN"; an empty CommandName leaves
            // "Tool/ ".
            return AssemTitle + "/ " + CommandName;
        }
        protected static void Init()
        {
            GoogleCredential credential;

            // FileStream throws if the credential file is missing, and that exception reaches the
            // caller.
            using (var stream = new FileStream(Path.Combine(mlaConstraint.ContentsFolder, @"submit-comment-d350b5aba8ef.json"), FileMode.Open, FileAccess.Read))
            {
                credential = GoogleCredential.FromStream(stream).CreateScoped(Scopes);
            }
            service = new SheetsService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = ApplicationName,
            });
        }
        protected static string ReadSheet(int index)
        {
            // Fetches columns A to J of the AppList sheet.
            var range = $"{sheet}!A:J";
            var request = service.Spreadsheets.Values.Get(SpreadsheetId, range);
            var response = request.Execute();
            var values = response.Values;
            if (values != null && values.Count > 0)
            {
                foreach (var row in values)
                {
                    // Column B holds the app id; `as string` yields null for a cell that is not a
                    // string.
                    var appIdCell = row[1] as string;
                    // Returns the first matching row's cell at index; a matching row with fewer
                    // than index+1 cells throws.
                    if (appIdCell == AppId) return row[index] as string;
                }
            }
            // Null when the sheet has no values or when no row matches AppId.
            return null;
        }
        public static bool CheckForInternetConnection(string url)
        {
            try
            {
                // Opening the stream is the whole test; any exception, such as a bad URL, a name
                // lookup failure or an HTTP error, lands in the catch.
                using (var client = new WebClient())
                {
                    using (client.OpenRead(url))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
        public static void LicenseExpiredWarning(int spanDays)
        {
            // A missing or unreadable file leaves the in-memory flag values in place.
            try { ReadJson(); } catch (Exception) { }
            List<int> showWarningDays = new List<int>() { 1, 3, 5, 7 };
            // With spanDays 7 the first call shows the warning and clears ShowOneTime, so a second
            // call that day stays silent; day 6 re-arms it, and day 5 warns again.
            if (showWarningDays.Contains(spanDays))
            {
                if (ShowOneTime)
                {
                    MessageBox.Show($"Your software will expire in {spanDays} days!\n" + "Please contact: support@author.example", AppId, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ShowOneTime = false;
                }
            }
            else
            {
                ShowOneTime = true;
            }
            // Saves on every call, so the re-armed or cleared flag survives to the next session.
            WriteJson();
        }
        public static int GetCountQuatevik()
        {
            // A missing file keeps the in-memory count, which starts at 0.
            try { ReadJson(); } catch (Exception) { }
            CountQuatevik += 1;
            WriteJson();
            // Returns the count from before this call: a stored 4 is saved as 5 and the method
            // returns 4.
            return CountQuatevik-1;
        }
        /// <summary>
        /// The shape of rateus.json; the field names are its JSON keys.
        /// </summary>
        public class GarvoRio
        {
            public bool DoNotShowAgain;
            public int CountQuatevik;
            public bool ShowOneTime;
        }
        protected static void WriteJson()
        {
            GarvoRio m = new GarvoRio();
            m.DoNotShowAgain = DoNotShowAgain;
            m.CountQuatevik = CountQuatevik;
            m.ShowOneTime = ShowOneTime;
            var Json = Newtonsoft.Json.JsonConvert.SerializeObject(m, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(Path.Combine(mlaConstraint.DocAppFolder, jsonFile), Json);
        }
        protected static void ReadJson()
        {
            string json = File.ReadAllText(Path.Combine(mlaConstraint.DocAppFolder, jsonFile));
            GarvoRio myDeserializedClass = new GarvoRio();
            // An empty file deserializes to null, and the next line then throws; callers wrap
            // ReadJson in try.
            myDeserializedClass = JsonConvert.DeserializeObject<GarvoRio>(json);
            DoNotShowAgain = myDeserializedClass.DoNotShowAgain;
            CountQuatevik = myDeserializedClass.CountQuatevik;
            ShowOneTime = myDeserializedClass.ShowOneTime;
        }
        private static readonly string jsonFile = "rateus.json";

        #region Donate version
        public class EvvaliaLucky
        {
            public bool Status;
        }
        /// <summary>
        /// Created by the static initializer when the type is first used; CreateDirectory leaves an
        /// existing folder as it is.
        /// </summary>
        static readonly DirectoryInfo directory2 = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "QuateVikRevit", "About", AppId));
        private static readonly string jsonFile2 = "donateQuatevik.json";
        public static bool Status;
        public static void ReadDonateInfo()
        {
            // Throws if donateQuatevik.json does not exist yet.
            string json = File.ReadAllText(Path.Combine(directory2.FullName, jsonFile2));
            EvvaliaLucky myDeserializedClass = new EvvaliaLucky();
            myDeserializedClass = JsonConvert.DeserializeObject<EvvaliaLucky>(json);
            Status = myDeserializedClass.Status;
        }
        public static void WriteDonateInfo()
        {
            EvvaliaLucky m = new EvvaliaLucky();
            m.Status = Status;
            var Json = Newtonsoft.Json.JsonConvert.SerializeObject(m, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(Path.Combine(directory2.FullName, jsonFile2), Json);
        }
        public static bool CheckDonateInfo(string userId)
        {
            try
            {
                // Reads columns A to F of the DonatedList sheet.
                var range = $"DonatedList!A:F";
                var request = service.Spreadsheets.Values.Get(SpreadsheetId, range);
                var response = request.Execute();
                var values = response.Values;
                if (values != null && values.Count > 0)
                {
                    foreach (var row in values)
                    {
                        // Column E must equal AppId and column C the user id; the first such row
                        // decides the result.
                        if (row[4].ToString() == AppId && row[2].ToString() == userId)
                        {
                            // Text in column F marks a problem entry, which shows the message and
                            // returns false.
                            if (row.Count > 5 && !string.IsNullOrEmpty(row[5].ToString()))
                            {
                                MessageBox.Show("Your donate version has some problems. Please contact the author for more info! Thank you.", string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return false;
                            }
                            else return true;
                        }
                    }

                    // False when no row matches.
                    return false;
                }
            }
            catch (Exception)
            { }
            // Also false for an empty sheet or any exception, including a null service or a row
            // shorter than five cells.
            return false;
        }
        #endregion

    }
}
