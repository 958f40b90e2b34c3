/*
 * Decides whether the add-in may run. It combines an offline countdown file, a license key checked
 * against a Google Sheets tab named after AppId, and an entitlement query to the Autodesk apps web
 * service for the signed-in user. Authentication first loads the saved key state from VNkey.json.
 * It then tries the countdown, then the key sheet when EnableVNKey is set, and otherwise the
 * entitlement query. License state lives in static fields that the JSON readers and writers copy
 * to and from disk. The expiry checks also drive LicenseExpiredWarning in GetWebContent.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Util.Store;
using LanvoRo.Resources;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Forms;

namespace LanvoRo.Auth
{
    public class InitializeUtils
    {
        //==== App config ======
        public static string AssemVersion = "2.3.0.5-25";
        public static string AssemTitle = Assembly.GetExecutingAssembly().GetName().Name;
        public static string AppId = "YOUR_APP_ID";
        protected static string RevitAppId = "YOUR_REVIT_APP_ID";
        /// <summary>
        /// Both initializers call GetUserInfo, which also assigns these two fields itself, and each
        /// call reads the AutoCAD system variables again. The type therefore has to be first
        /// touched inside a running AutoCAD session.
        /// </summary>
        public static string LoginUserId = GetUserInfo().Item2;
        public static string UserName = GetUserInfo().Item1;
        public static bool AutodeskLoginSuccess = false;
        /// <summary>
        /// Set by Entitlement and read by Authentication to choose its failure message.
        /// </summary>
        private HttpStatusCode _httpStatus;
        private String _serverStt;

        //Key and Date
        protected static String SavedLicenseKey;
        protected static DateTime Expiration;
        protected static int RemainingDays;
        /// <summary>
        /// WriteJsonLicense and ReadJsonLicense reassign this to the per-AppId subfolder before
        /// using it.
        /// </summary>
        private static DirectoryInfo directory = System.IO.Directory.CreateDirectory(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "QuateVikRevit", "About"));

        private static readonly String jsonFile = "VNkey.json";
        private static readonly String jsonFileGeneral = "appId.json";

        //Sheet config
        static readonly string[] Scopes = { SheetsService.Scope.Spreadsheets };
        static readonly string ApplicationName = "Submit Comment";
        static readonly string SpreadsheetId = "YOUR_SPREADSHEET_ID";
        private static SheetsService service;

        private static readonly MNConstraint mlaConstraint = new MNConstraint();

        //Serilizer
        [Serializable]
        private class EntitlementResponse
        {
            public String UserId { get; set; }
            public String AppId { get; set; }
            public Boolean IsValid { get; set; }
            public String Message { get; set; }
        }

        /// <summary>
        /// The serialized shape of VNkey.json, written by WriteJsonLicense and read by
        /// ReadJsonLicense.
        /// </summary>
        public class GarvoRio
        {
            public String ActiveKey;
            public String AppId;
            public Boolean EnableVNKey;
            public DateTime Expiration;
            public int RemainingDays;
        }

        /// <summary>
        /// get user info only if user logged in else just return PC name and userId is empty
        /// </summary>
        /// <returns></returns>
        static (String, String) GetUserInfo()
        {
            // "as string" gives null for a non-string value. LoginUserId can stay null or empty
            // when nobody is signed in, while UserName falls back to the machine name.
            LoginUserId = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("ONLINEUSERID") as string;
            UserName = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("ONLINEUSERNAME") as string;
            if (String.IsNullOrEmpty( UserName))  
                UserName = Environment.MachineName;
            return (UserName, LoginUserId);
        }    //**********************************

        protected static String AcadVer()
        {
            // The install path is read through late-bound COM, and its last four characters are
            // returned, so a path ending in "Cad 1234" gives "1234". A path shorter than four
            // characters throws.
            dynamic cver = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            string ff = cver.Path;
            var ff4 = ff.Substring(ff.Length - 4);
            return ff4;
        }

        public static string AcadVersion() 
        {
            return AcadVer();
        }

        /// <summary>
        /// Handles for authentication checking process
        /// </summary>
        /// <returns></returns>
        public Boolean Authentication()
        {
            // A login id equal to this value passes the entitlement branch even when the service
            // answers invalid.
            var developer = "DEVELOPER_USER_ID";
            AutodeskLoginSuccess = false;
            try
            {
                // A missing or unreadable VNkey.json leaves EnableVNKey false, so the flow falls
                // through to the entitlement check.
                ReadJsonLicense();      //check in file to found key
            }
            catch (Exception) { }

            // The offline countdown is checked first. While it lasts, no network check runs.
            if (CheckSilentLicenseFile())
            {
                AutodeskLoginSuccess = true;
                return true;
            }

            else
            {
                if (EnableVNKey)             //enable VN key to skip authentication process by login
                {
                    if (CheckLicenseSheet(SavedLicenseKey))      //active key and remaining days license 
                        return true;
                    else 
                        return false;
                }
                else
                {
                    #region Check Autodesk Id
                    // Without a signed-in id the entitlement service cannot be asked, so the
                    // method stops here.
                    if (String.IsNullOrEmpty(LoginUserId))
                    {
                        MessageBox.Show("Please sign in to your Autodesk Account or Enter your license key!", "WARNING",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }

                    // Entitlement is evaluated before the developer comparison, so _httpStatus is
                    // always set before the messages below read it.
                    if (Entitlement(AppId, LoginUserId) || LoginUserId == developer)
                    {
                        try
                        {
                            // Resets the offline countdown to 10 starts. A write failure is
                            // ignored, and the next start simply checks online again.
                            WriteJsonSilent();
                        }
                        catch (Exception) { }

                        AutodeskLoginSuccess = true;
                        return true;
                    }
                    else
                    {
                        // An OK status means the service answered but the entitlement was invalid
                        // or its body could not be parsed. Any other status is reported as a
                        // server problem.
                        if (_httpStatus == HttpStatusCode.OK)
                        {
                            MessageBox.Show("Your account has expired!\n" + 
                                            "Please purchase/renew the app\n" +
                                            "Thank you!\n" +
                                            $"\n{new string('-', 50)}\n{_httpStatus}",
                                "WELCOME", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(
                                $"\nServer Status: {_httpStatus}\n\n" +
                                $"Please contact:\n-> apps.customersupport@autodesk.com",
                                "We are sorry! :(", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Only Support URl to check entitlement with AutodeskAppId
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        private Boolean Entitlement(String appId, String userId)
        {
            // Sends GET webservices/checkentitlement with userid and appid as query parameters.
            var client = new RestClient("https://apps.autodesk.com/");

            var request = new RestRequest
            {
                Resource = "webservices/checkentitlement",
                Method = Method.GET
            };
            request.AddParameter("userid", userId);                     //code reference from webserver
            request.AddParameter("appid", appId);

            var response = client.Execute(request);
            var content = response.Content;
            _serverStt = "Check entitlement: " + content;

            _httpStatus = response.StatusCode;
            Boolean valid = false;

            // Only an OK reply is parsed. Every other status returns false.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    valid = new RestSharp.Serialization.Json.JsonDeserializer()
                        .Deserialize<EntitlementResponse>(response).IsValid;
                }
                catch
                {
                    valid = false;
                }
            }
            return valid;
        }

        /// <summary>
        /// Write licensed data into a file for checking
        /// </summary>
        private void WriteJsonLicense()
        {
            // Saves the current static license fields. It recreates the per-AppId folder first so
            // the write does not fail on a missing directory.
            var garvoRio = new GarvoRio();

            //write data
            garvoRio.EnableVNKey = EnableVNKey;       //enable private key
            garvoRio.Expiration = Expiration;
            garvoRio.ActiveKey = SavedLicenseKey;
            garvoRio.RemainingDays = RemainingDays;

            directory = System.IO.Directory.CreateDirectory(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "QuateVikRevit", "About", AppId));

            // Write it to disk.
            string output = JsonConvert.SerializeObject(garvoRio, Formatting.Indented);
            File.WriteAllText(Path.Combine(directory.FullName, jsonFile), output);
        }   

        /// <summary>
        /// Throws if VNkey.json does not exist. Authentication catches that.
        /// </summary>
        private static void ReadJsonLicense()
        {
            directory = System.IO.Directory.CreateDirectory(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "QuateVikRevit", "About", AppId));

            var fileContent = System.IO.File.ReadAllText(Path.Combine(directory.FullName, jsonFile));
            GarvoRio garvoRio = new GarvoRio();
            // Empty content deserializes to null, so the assignments below throw, and the caller
            // catches that.
            garvoRio = JsonConvert.DeserializeObject<GarvoRio>(fileContent);
            EnableVNKey = garvoRio.EnableVNKey;       //enable private key
            SavedLicenseKey = garvoRio.ActiveKey;
            Expiration = garvoRio.Expiration;
            RemainingDays = garvoRio.RemainingDays;
        }

        /// <summary>
        /// Fills this class's own private service, which is a separate field from the one
        /// GetWebContent.Init sets.
        /// </summary>
        private static void Init()
        {
            // Load credentials securely
            GoogleCredential credential;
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

        /// <summary>
        /// Calls Init each time, so every read reloads the credential file. The result is null when
        /// the tab has no values.
        /// </summary>
        private static IList<IList<Object>> GetRows(string sheet)
        {
            Init();

            String range = $"{sheet}!A:Z";
            SpreadsheetsResource.ValuesResource.GetRequest request = service.Spreadsheets.Values.Get(SpreadsheetId, range);

            var response = request.Execute();
            var values = response.Values;

            return response.Values;
        }

        /// <summary>
        /// Check the license file and expiration date
        /// </summary>
        /// <returns></returns>
        private static bool CheckLicenseFile()
        {
            try
            {
                var spanDate = Expiration - DateTime.Now;

                //Check Expirated date
                var days = spanDate.Days;
                GetWebContent.LicenseExpiredWarning(days);

                if (days <= 0)
                {
                    var filePath = LicenseFolders.LicenseFile;
                    if (File.Exists(filePath)) File.Delete(filePath);

                    MessageBox.Show("Your license has been expired\nPlease renew the license.",
                        "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return true;
        }

        /// <summary>
        /// get user id from autodesk environment
        /// </summary>
        /// <returns></returns>
        private static String GetUserId()
        {
            // Without a login id it falls back to the MAC address of the first interface that is
            // up. PhysicalAddress.ToString writes it as hex with no separators, which is the form
            // the sheet's user column must match. The result is null if no interface is up.
            if (!String.IsNullOrEmpty(LoginUserId)) return LoginUserId;
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .FirstOrDefault();
        }

        /// <summary>
        /// Stores the truncated day count in RemainingDays, which WriteJsonLicense later saves. Any
        /// exception returns true.
        /// </summary>
        private static bool CheckLicenseTime(DateTime dateTime)
        {
            try
            {
                var spanDate = dateTime - DateTime.Now;

                //Check Expirated date
                var days = spanDate.Days;
                RemainingDays = days;
                GetWebContent.LicenseExpiredWarning(days);

                if (days <= 0)
                    return false;
            }
            catch (Exception)
            {
                // ignored
            }
            return true;
        }

        /// <summary>
        /// Searches the tab named AppId for rows where column B equals the key and column F equals
        /// the user id. Column E holds the status: "0" deactivated, "1" active (expiry date in D),
        /// "2" expired. A matching row with any other status lets the loop continue to later rows.
        /// </summary>
        private bool CheckLicenseSheet(String key)
        {
            try
            {
                var userId = GetUserId();
                var rows = GetRows(AppId);             //read excel file

                if (rows != null && rows.Count > 0)
                {
                    foreach (var row in rows)
                    {
                        if (row[1].ToString() == key && row[5].ToString() == userId)
                        {
                            //if the key is disable -> out
                            if (row[4].ToString() == "0")
                            {
                                // Clears the saved key flag on disk, so the next start goes back
                                // to the entitlement check.
                                EnableVNKey = false;
                                WriteJsonLicense();

                                MessageBox.Show("Your license has been deactivated");
                                return false;
                            }

                            //if the key is active -> check date license
                            if (row[4].ToString() == "1")
                            {
                                var expiredTimeStr = row[3].ToString();
                                // Accepts "MM/dd/yyyy" first and then "MM-dd-yyyy". If both fail,
                                // the method returns true without checking or saving the date.
                                var parsed = DateTime.TryParseExact(expiredTimeStr, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiredTime);
                                try
                                {
                                    if (!parsed) expiredTime = DateTime.ParseExact(expiredTimeStr, "MM-dd-yyyy", CultureInfo.InvariantCulture);
                                }
                                catch (Exception) { return true; }

                                if (CheckLicenseTime(expiredTime))
                                {
                                    WriteJsonLicense();

                                    // Column G equal to "OFF" starts the offline countdown, so the
                                    // next 10 starts skip the sheet.
                                    if (row[6].ToString().Equals("OFF"))
                                        WriteJsonSilent();
                                    return true;
                                }
                                else                                                         //end date
                                {
                                    MessageBox.Show("Your license has been expired\nPlease renew the license.",
                                        "", MessageBoxButtons.OK, MessageBoxIcon.Error);

                                    //disable a key*
                                    UpdateCell(AppId, "E", (rows.IndexOf(row) + 1).ToString(), "2");
                                    return false;
                                }
                            }

                            //'2' and others: out
                            if (row[4].ToString() == "2")
                            {
                                MessageBox.Show("Your license has been expired\nPlease renew the license.",
                                    "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Network, credential and row-index errors all land here.
                MessageBox.Show("Cannot connect to the license server!\nPlease check your internet connection." +
                                $"{e}",
                    "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Reached when no row matches both the key and the user id, or when matching rows have
            // an unlisted status.
            MessageBox.Show("Your license has been expired or deactivated\nPlease renew the license.",
                "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            WriteJsonLicense();
            return false;
        }

        //https://developers.google.com/sheets/api/reference/rest/v4/spreadsheets.values/update
        /// <param name="sheetName"></param>
        /// <param name="col">A -> Z</param>
        /// <param name="row">sheet row index</param>
        /// <param name="replacedValue"></param>
        private static void UpdateCell(String sheetName, String col, String row, String replacedValue)
        {
            // For example, sheet "X", column "E" and row "5" give the range "X!E5".
            var range = $"{sheetName}!{col}{row}";

            var valueRange = new ValueRange();
            var valueList = new List<object>() { replacedValue };
            valueRange.Values = new List<IList<object>> { valueList };

            // Uses the service that the preceding GetRows call set through Init.
            var updateRequest = service.Spreadsheets.Values.Update(valueRange, SpreadsheetId, range);
            // USERENTERED makes the sheet parse the value as if it were typed, so "2" is stored as
            // a number.
            updateRequest.ValueInputOption =
                SpreadsheetsResource.ValuesResource.UpdateRequest
                    .ValueInputOptionEnum.USERENTERED;

            UpdateValuesResponse response = updateRequest.Execute();
        }

        /// <summary>
        /// Offline activation counter
        /// </summary>
        private static void WriteJsonSilent(int remainDays = 10)
        {
            var evvaliaVuive = new EvvaliaVuiVe {CheckingRemainDays = remainDays};

            string output = JsonConvert.SerializeObject(evvaliaVuive, Formatting.Indented);
            System.IO.File.WriteAllText(LicenseFolders.ActivateOffline, output);
        }

        private static int ReadJsonSilent()
        {
            var fileContent = System.IO.File.ReadAllText(LicenseFolders.ActivateOffline);
            var evvaliaVuive = JsonConvert.DeserializeObject<EvvaliaVuiVe>(fileContent);
            return evvaliaVuive.CheckingRemainDays;
        }

        private static bool CheckSilentLicenseFile()
        {
            try
            {
                // A missing or corrupt file lands in the catch below and returns false.
                var days = ReadJsonSilent();

                // Each passing start stores one less. Starting from 10, the starts that read 10
                // down to 1 pass, and the start that reads 0 deletes the file and falls back to an
                // online check.
                if (days <= 0)
                {
                    if (File.Exists(LicenseFolders.ActivateOffline))
                    {
                        File.Delete(LicenseFolders.ActivateOffline);
                    }
                    return false;
                }
                else
                    WriteJsonSilent(days - 1);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        //==== key ======
        protected static bool EnableVNKey { get; set; }

        //--> json file
        public class EvvaliaVuiVe
        {
            /// <summary>
            /// The number of remaining starts that skip the online check.
            /// </summary>
            public int CheckingRemainDays;
        }
    }
}
