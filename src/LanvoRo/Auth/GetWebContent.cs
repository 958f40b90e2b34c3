/*
 * Keeps the add-in's usage state in three places: static fields in memory, two JSON files under My
 * Documents, and a Google Sheets spreadsheet. The static fields act as the live copy. ReadJson
 * overwrites them from rateus.json and WriteJson saves them back, so callers read, change and then
 * write. Sheet reads need Init to set the shared service first.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Sheets.v4;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using LanvoRo.Resources;
using Google.Apis.Util.Store;
using System.Collections.Generic;

namespace LanvoRo.Auth
{
    public class GetWebContent : InitializeUtils
    {
        private static readonly MNConstraint mlaConstraint = new MNConstraint();

        //Sheet config
        protected static readonly string[] Scopes = { SheetsService.Scope.Spreadsheets };
        protected static readonly string ApplicationName = "Submit Comment";
        protected static readonly string sheet = "AppList";
        protected static readonly string SpreadsheetId = "YOUR_SPREADSHEET_ID";
        /// <summary>
        /// Stays null until Init runs. ReadSheet then throws, and CheckDonateInfo catches the error
        /// and returns false.
        /// </summary>
        protected static SheetsService service;

        /// <summary>
        /// Sent with every SendData call as the error-report field.
        /// </summary>
        public static string ReportError = "No Error ♥";
        public static string CommandName = "";
        /// <summary>
        /// The run counter, persisted in rateus.json through WriteJson and ReadJson.
        /// </summary>
        public static int CountQuatevik = 0;
        public static bool DoNotShowAgain = false;
        public static bool ShowOneTime = false;
        public static bool Status = false;
        private static readonly string jsonFile = "rateus.json";
        private static readonly string jsonFile2 = "donateQuatevik.json";
        /// <summary>
        /// Created when the type initializes. CreateDirectory also succeeds if the folder already
        /// exists, and the AppId segment gives each app its own donation file.
        /// </summary>
        static readonly DirectoryInfo directory2 = System.IO.Directory.CreateDirectory(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "QuateVikRevit", "About", AppId));

        /// <summary>
        /// The serialized shape of rateus.json. Inside this class it hides the GarvoRio nested in
        /// InitializeUtils.
        /// </summary>
        public class GarvoRio
        {
            public int CountQuatevik;
            public bool DoNotShowAgain;
            public bool ShowOneTime;
        }

        public class EvvaliaLucky
        {
            public bool Status;
        }
        #region Getting Data From SpreadSheet
        protected static void SendData()
        {
            // Sends the user name, login id, the last four characters of the AutoCAD install path,
            // the app name joined to the version, and ReportError.
            SpreadSheetConnector.GetDataSheet(
                UserName, LoginUserId, AcadVersion(), _getAppName() + "-" + AssemVersion, ReportError);
        }

        protected static String _getAppName()
        {
            // With CommandName empty this yields the assembly name followed by "/ ".
            return AssemTitle  + "/ " + CommandName;
        }

        protected static void Init()
        {
            // Load credentials securely
            GoogleCredential credential;
            // FileMode.Open throws if the credential file is missing from ContentsFolder, and Init
            // does not catch that exception.
            using (var stream = new FileStream(Path.Combine(mlaConstraint.ContentsFolder, "submit-comment-d350b5aba8ef.json"), FileMode.Open, FileAccess.Read))
            {
                credential = GoogleCredential.FromStream(stream)
                    .CreateScoped(Scopes);
            }

            service = new SheetsService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                ApplicationName = ApplicationName
            });
        }
        protected static String ReadSheet(int index)
        {
            // Reads columns A through J. The first row whose column B equals AppId supplies the
            // cell at index (0 is A, 2 is C). A row that lacks that cell, or no matching row at
            // all, gives null, because ElementAtOrDefault does not throw on short rows.
            String range = $"{sheet}!A:J";
            SpreadsheetsResource.ValuesResource.GetRequest
                request = service.Spreadsheets.Values.Get(SpreadsheetId, range);

            var response = request.Execute();
            var values = response.Values;
            if (values != null && values.Count > 0)
            {
                foreach (var row in values)
                {
                    if ((row.ElementAtOrDefault(1) as String) == AppId)
                    {
                        return row.ElementAtOrDefault(index) as String;
                    }
                }
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Check the Internet Check
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool CheckForInternetConnection(string url)
        {
            try
            {
                // Opens the URL and disposes the stream without reading it. Any failure, including
                // an error HTTP status, returns false.
                using (var client = new WebClient())
                using (client.OpenRead(url))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }


        //Display an alert one time
        public static void LicenseExpiredWarning(int spanDays)
        {
            try
            {
                // If the file is missing or unreadable, the earlier in-memory values stay.
                ReadJson();
            }
            catch (Exception)
            {
                // ignored
            }


            // Warns only at exactly 1, 3, 5 or 7 days left. Any other day re-arms ShowOneTime, so
            // one alert shows per warning day. Day 5 alerts again only if a run on day 6 re-armed
            // the flag after day 7's alert.
            var list = new List<int>() { 1, 3, 5, 7 };
            if (list.Contains(spanDays))
            {
                if (ShowOneTime)
                {
                    MessageBox.Show($"Your software will expire in {spanDays} days!\n" +
                                    $"Please contact: support@addin-vendor.example", $"{AppId}", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ShowOneTime = false;
                }
            }
            else
            {
                ShowOneTime = true;
            }
            // Saves the flag together with the counter, because WriteJson writes all three fields.
            WriteJson();
        }

        /// <summary>
        /// Counts how many times the app has run
        /// </summary>
        /// <returns></returns>
        public static int GetCountQuatevik()
        {
            try
            {
                ReadJson();
            }
            catch (Exception)
            {
                // ignored
            }
            // Returns the count before the increment. On a first run with no file, the method
            // returns 0 and stores 1.
            CountQuatevik += 1;
            WriteJson();
            return CountQuatevik-1;
        }

        protected static void WriteJson()
        {
            var garvoRio = new GarvoRio();

            //write data
            garvoRio.DoNotShowAgain = DoNotShowAgain;
            garvoRio.CountQuatevik = CountQuatevik;
            garvoRio.ShowOneTime = ShowOneTime;

            // Write it to disk.
            string output = JsonConvert.SerializeObject(garvoRio, Formatting.Indented);
            // Overwrites the whole file with the current static values.
            System.IO.File.WriteAllText(Path.Combine(mlaConstraint.DocAppFolder, jsonFile), output);
        }
        protected static void ReadJson()
        {
            var fileContent = System.IO.File.ReadAllText(Path.Combine(mlaConstraint.DocAppFolder, jsonFile));
            GarvoRio garvoRio = new GarvoRio();
            // An empty file deserializes to null, and the next line then throws. Both callers of
            // ReadJson catch that.
            garvoRio = JsonConvert.DeserializeObject<GarvoRio>(fileContent);
            DoNotShowAgain = garvoRio.DoNotShowAgain;
            CountQuatevik = garvoRio.CountQuatevik;
            ShowOneTime = garvoRio.ShowOneTime;
        }

        public static void ReadDonateInfo()
        {
            // Throws if the donation file is missing, and this method does not catch it.
            var fileContent = System.IO.File.ReadAllText(Path.Combine(directory2.FullName, jsonFile2));
            var evvaliaLucky = new EvvaliaLucky();
            evvaliaLucky = JsonConvert.DeserializeObject<EvvaliaLucky>(fileContent);
            Status = evvaliaLucky.Status;
        }
        public static void WriteDonateInfo()
        {
            var evvaliaLucky = new EvvaliaLucky();

            //write data
            evvaliaLucky.Status = Status;

            // Write it to disk.
            string output = JsonConvert.SerializeObject(evvaliaLucky, Formatting.Indented);
            System.IO.File.WriteAllText(Path.Combine(directory2.FullName, jsonFile2), output);
        }
        /// <summary>
        /// Looks in DonatedList for the first row whose column E is AppId and column C is userId. A
        /// non-empty column F shows a message and returns false. Any exception, including a null
        /// service or a short row, ends in false.
        /// </summary>
        public static bool CheckDonateInfo(string userId)
        {
            try
            {
                //Donated List
                String range = $"DonatedList!A:F";
                SpreadsheetsResource.ValuesResource.GetRequest
                    request = service.Spreadsheets.Values.Get(SpreadsheetId, range);

                var response = request.Execute();
                var values = response.Values;
                if (values != null && values.Count > 0)
                {
                    foreach (var row in values)
                    {
                        if (row[4].ToString() == AppId && row[2].ToString() == userId)
                        {
                            if(!String.IsNullOrEmpty(row[5].ToString()))
                            {
                                MessageBox.Show("Your donate version has some problems. Please contact the author for more info! Thank you.",
                                    String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return false;
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;         
        }
    }
}
