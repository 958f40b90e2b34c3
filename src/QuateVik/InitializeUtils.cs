/*
 * Decides at run time whether the add-in may be used, using assembly metadata and the AutoCAD
 * online user read when the type is initialized. Autenticacion tries a chain of sources in order:
 * a recent offline-activation stamp, then a saved license key checked against a per-app Google
 * Sheet, then the Autodesk entitlement web service. License state (key, enabled flag, expiration,
 * remaining days) is kept in VNkey.json under Documents/QuateVikRevit/About/AppId. ReadJsonLicense
 * must run before the key and silent checks, because they read the static fields it fills.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Windows.Forms;
using AboutMe.Lib;
using System.Windows.Interop;
using System.Reflection;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Sheets.v4;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;
using System.IO;
using MNConstraint = LanvoRo.Resources.MNConstraint;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Exception = System.Exception;

namespace QuateVik
{
    public class InitializeUtils
    {
        /// <summary>
        /// The file version with a fixed suffix; CheckNewVersion keeps only the digits of this
        /// whole string.
        /// </summary>
        public static string AssemVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>().Version + "-b9.0";
        public static string AssemTitle = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title;
        public static string AssemUrl = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration; 
        public static string AssemPrd = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product;
        public static string AppId = "YOUR_APP_ID";
        protected static string RevitAppId = "YOUR_REVIT_APP_ID";
        /// <summary>
        /// Reassigned to the per-app subfolder by the license read and write methods.
        /// </summary>
        private static DirectoryInfo directory = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "QuateVikRevit", "About"));
        /// <summary>
        /// Static fields are initialized in textual order, so these AutoCAD system-variable reads
        /// happen on first use of the type and must run inside AutoCAD. GetUserInfo assigns both
        /// fields itself and runs once for each field.
        /// </summary>
        public static string LoginUserId = GetUserInfo().LoginUserId;
        public static string UserName = GetUserInfo().UserName;

        private static (string UserName, string LoginUserId) GetUserInfo()
        {
            LoginUserId = Application.GetSystemVariable("ONLINEUSERID") as string;
            UserName = Application.GetSystemVariable("ONLINEUSERNAME") as string;
            // The user name falls back to the machine name, but LoginUserId has no fallback and
            // stays empty when signed out, which Autenticacion checks.
            if (string.IsNullOrEmpty(UserName)) UserName = Environment.MachineName;
            return (UserName,LoginUserId);
        }
        protected static string AcadVer()
        {
            dynamic acadApp = Application.AcadApplication;
            string acadPath = acadApp.Path;
            // Keeps the last four characters of the install path, so a path ending in "AutoCAD
            // 2024" gives "2024".
            string yearPart = acadPath.Substring(acadPath.Length - 4);
            return yearPart;
        }
        public static string AcadVersion()
        {
            return AcadVer();
        }
        /// <summary>
        /// Returns true on the first source that grants use; the order matters because an enabled
        /// key makes the sheet the only judge and skips the account check.
        /// </summary>
        public bool Autenticacion()
        {
            string creatorId = "YOUR_CREATOR_USER_ID";
            // A missing VNkey.json leaves EnableVNKey false and the key null, so the flow moves on
            // to the account checks.
            try { ReadJsonLicense(); } catch (Exception) { }
            // A valid offline stamp grants use with no network call.
            if (CheckSilentLicenseFile()) return true;
            else if (EnableVNKey)
            {
                if (CheckLicenseSheet(SavedLicenseKey)) return true;
                else return false;
            }
            else if (string.IsNullOrEmpty(LoginUserId))
            {
                MessageBox.Show("Please sign in to your Autodesk Account or Enter your license key!", "WARNING", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            else if (Entitlement(AppId,LoginUserId) || LoginUserId == creatorId)
            {
               // Stamps the current time for CheckSilentLicenseFile, which accepts it only while
               // it is under 25 days old and the loaded Expiration is still ahead.
               try { WriteJsonSilent(); } catch (Exception) { }
                return true;
            }
            MessageBox.Show("Your account has expired!\nPlease purchase/renew the app.!\n\n(In AutoCAD window -> About)", "LICENSE PROBLEM!", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Opens the About window modelessly over the main AutoCAD window, then denies use.
            Application.ShowModelessWindow(Application.MainWindow.Handle,new AboutWPFWindow(new AboutVm()));
            return false;
        }


         /// <summary>
         /// Receives the entitlement service's JSON; only IsValid is read.
         /// </summary>
         [Serializable]
        private class EntitlementResponse
        {
            public string UserId { get; set; }
            public string AppId { get; set; }
            public bool IsValid { get; set; }
            public string Message { get; set; }
        }
        private bool Entitlement(string appId, string userId)
        {
            // Sends GET webservices/checkentitlement with userid and appid query parameters.
            var client = new RestSharp.RestClient("https://apps.autodesk.com/");
            var request = new RestSharp.RestRequest
            {
                Resource = "webservices/checkentitlement",
                Method = RestSharp.Method.GET
            };
            request.AddParameter("userid", userId);
            request.AddParameter("appid", appId);
            var response = client.Execute(request);
            var responseContent = response.Content;
            bool isValid = false;
            // Any status other than HTTP 200, including a failed request, and any body that fails
            // to deserialize all give false.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    var deserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                    var entitlementResponse = deserializer.Deserialize<EntitlementResponse>(response);
                    isValid = entitlementResponse.IsValid;
                }
                catch
                {
                    isValid = false;
                }
            }
            return isValid;
        }
        /// <summary>
        /// Whole days are counted after truncation: a stamp 24 days and 23 hours old gives 24 and
        /// passes, and an Expiration less than a day ahead gives 0 and fails.
        /// </summary>
        private static bool CheckSilentLicenseFile()
        {
            try
            {
                ReadJsonSilent();
                TimeSpan span = (DateTime.Now - _firstCheckTime);
                int days = span.Days;
                if(days>= 25)
                {
                    // A stamp 25 or more days old is deleted, so the next run has to go through a
                    // full check again.
                    if (File.Exists(RvtSheetsToDWG.Resources.LicenseFolders.ActivateOffline)) File.Delete(RvtSheetsToDWG.Resources.LicenseFolders.ActivateOffline);
                    return false;
                }
                TimeSpan span2 = Expiration - DateTime.Now;
                int days2 = span2.Days;
                if (days2 <= 0) return false;
            }
            catch (Exception)
            {
                // A missing or unreadable stamp file also gives false.
                return false;
            }
            return true;
        }
        protected static bool EnableVNKey { get; set; }
        /// <summary>
        /// The shape of VNkey.json; its AppId key is not filled by WriteJsonLicense.
        /// </summary>
        public class GarvoRio
        {
            public bool EnableVNKey;
            public string ActiveKey;
            public DateTime Expiration;
            public int RemainingDays;
            public string AppId;
        }
        private void WriteJsonLicense()
        {
            GarvoRio m = new GarvoRio();
            m.EnableVNKey = EnableVNKey;
            m.Expiration = Expiration;
            m.ActiveKey = SavedLicenseKey;
            m.RemainingDays = RemainingDays;
            
            // CreateDirectory returns the existing folder when it is already there.
            directory = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "QuateVikRevit", "About", AppId));
            var Json = Newtonsoft.Json.JsonConvert.SerializeObject(m, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(Path.Combine(directory.FullName, jsonFile), Json);
        }
        private static void ReadJsonLicense()
        {
            directory = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "QuateVikRevit", "About", AppId));
            string json = File.ReadAllText(Path.Combine(directory.FullName, jsonFile));
            GarvoRio myDeserializedClass = new GarvoRio();
            myDeserializedClass = Newtonsoft.Json.JsonConvert.DeserializeObject<GarvoRio>(json);
            EnableVNKey = myDeserializedClass.EnableVNKey;
            SavedLicenseKey = myDeserializedClass.ActiveKey;
            Expiration = myDeserializedClass.Expiration;
            RemainingDays = myDeserializedClass.RemainingDays;
        }
        protected static string SavedLicenseKey;
        protected static DateTime Expiration;
        protected static int RemainingDays;
        /// <summary>
        /// Private to this class, so these methods use VNkey.json while GetWebContent's own
        /// jsonFile names rateus.json.
        /// </summary>
        private static readonly string jsonFile = "VNkey.json";
        private static readonly string jsonFileGeneral = "appId.json";


        /// <summary>
        /// These fields are separate from GetWebContent's copies; this class's Init sets only its
        /// own service.
        /// </summary>
        static readonly string[] Scopes = { SheetsService.Scope.Spreadsheets };
        static readonly string ApplicationName = "Submit Comment";
        static readonly string SpreadsheetId = "YOUR_SPREADSHEET_ID";
        readonly static MNConstraint mlaConstraint = new MNConstraint();
        static SheetsService service;

        static void Init()
        {
            GoogleCredential credential;

            using (var stream =
                new FileStream(Path.Combine(mlaConstraint.ContentsFolder, @"submit-comment-d350b5aba8ef.json"), FileMode.Open, FileAccess.Read))
            {
                credential = GoogleCredential.FromStream(stream).CreateScoped(Scopes);
            }
            service = new SheetsService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = ApplicationName,
            });
        }

        /// <summary>
        /// Builds a new client on every call and reads columns A to Z of the sheet with the given
        /// name; returns null when the sheet has no values.
        /// </summary>
        static IList<IList<object>> GetRows(string sheet)
        {
            Init();
            var range = $"{sheet}!A:Z";
            var request = service.Spreadsheets.Values.Get(SpreadsheetId, range);
            var response = request.Execute();
            var values = response.Values;
            return response.Values;
        }
        /// <summary>
        /// Warns through LicenseExpiredWarning, and at zero or fewer days deletes the license file
        /// and returns false; any exception results in true.
        /// </summary>
        private static bool CheckLicenseFile()
        {
            try
            {
                TimeSpan span = (Expiration - DateTime.Now);
                int days = span.Days;
                GetWebContent.LicenseExpiredWarning(days);
                if (days <= 0)
                {
                    string filePath = RvtSheetsToDWG.Resources.LicenseFolders.LicenseFile;
                    if (File.Exists(filePath)) File.Delete(filePath);
                    MessageBox.Show("Your license has been expired\nPlease renew the license.", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            catch (Exception)
            { }
            return true;
        }

        private static string GetUserId()
        {
            if (!string.IsNullOrEmpty(LoginUserId)) return LoginUserId;
            // Without an online id, falls back to the hardware address of the first network
            // interface that is up, in the order the OS lists them; null if none is up.
            return NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
        }

        private static bool CheckLicenseTime(DateTime dateTime)
        {
            try
            {
                // An expiry 3 days and 5 hours ahead gives 3: RemainingDays becomes 3, a warning
                // may show, and the method returns true; a past date gives a negative count and
                // false.
                TimeSpan span = (dateTime - DateTime.Now);
                int days = span.Days;
                RemainingDays = days;
                GetWebContent.LicenseExpiredWarning(days);
                if (days <= 0) return false;
            }
            catch (Exception)
            { }
            return true;
        }

        /// <summary>
        /// Row layout: B key, D expiry date, E status (0 deactivated, 1 active, 2 expired), F user
        /// id, G optional "OFF". The key and the user id must both match.
        /// </summary>
        private bool CheckLicenseSheet(string key)
        {
            try
            {
                var userId = GetUserId();
                IList<IList<object>> dt = GetRows(AppId);
                if (dt != null && dt.Count > 0)
                {
                    foreach (var row in dt)
                    {
                        // A row shorter than six cells throws here, before later rows are checked,
                        // and ends in the connection-error catch below.
                        if (row[1].ToString() == key && row[5].ToString() == userId)
                        {
                            if (row[4].ToString() == "0")
                            {
                                // Turns the key off locally, so the next Autenticacion skips the
                                // sheet check.
                                EnableVNKey = false;
                                WriteJsonLicense();
                                MessageBox.Show("Your license has been deactivated");
                                return false;
                            }
                            else if (row[4].ToString() == "1")
                            {
                                string dateString = row[3].ToString();
                                // Dates are tried as MM/dd/yyyy first and MM-dd-yyyy second, both
                                // culture-invariant.
                                bool isSuccess = DateTime.TryParseExact(dateString, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate);

                                try
                                {
                                    if (!isSuccess) parsedDate = DateTime.ParseExact(dateString, "MM-dd-yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                }
                                catch (Exception)
                                {
                                    // A date that neither format reads grants use without writing
                                    // the license file.
                                    return true;
                                }
                                
                                if (CheckLicenseTime(parsedDate)) 
                                {
                                    // Saves the key state with the RemainingDays that
                                    // CheckLicenseTime just set.
                                    WriteJsonLicense();
                                    // Column G holding "OFF" also writes the offline stamp, which
                                    // lets the next runs pass through CheckSilentLicenseFile.
                                    if(row.Count > 6 && row[6].ToString().Equals("OFF")) WriteJsonSilent();

                                    return true;
                                }
                                MessageBox.Show("Your license has been expired\nPlease renew the license.", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                // IndexOf is 0-based and the range starts at sheet row 1, so the
                                // third row (index 2) gives cell E3. It works because GetRows has
                                // already set service.
                                UpdateCell(AppId, "E", (dt.IndexOf(row)+1).ToString(), "2");
                                return false;
                            }
                            else if (row[4].ToString() == "2")
                            {
                                MessageBox.Show("Your license has been expired\nPlease renew the license.", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches every failure in this method, including network errors and short rows,
                // not only connection errors.
                MessageBox.Show("Cannot connect to the license server!\nPlease check your internet connection."+ex, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Reached when no row matches both key and user, or when the status is not 0, 1 or 2;
            // the current fields are still saved.
            MessageBox.Show("Your license has been expired or deactivated\nPlease renew the license.", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            WriteJsonLicense();
            return false;
        }
        private static void UpdateCell(string sheetName, string col, string row, string replacedValue)
        {
            // Builds a single-cell A1 range such as "AppName!E3".
            var range = $"{sheetName}!{col}{row}";
            ValueRange valueRange = new ValueRange();
            List<object> oblist = new List<object>() { replacedValue };
            valueRange.Values = new List<IList<object>> { oblist };
            var updateRequest = service.Spreadsheets.Values.Update(valueRange, SpreadsheetId, range);
            // USER_ENTERED makes Sheets parse the value as if it had been typed into the cell.
            updateRequest.ValueInputOption = SpreadsheetsResource.ValuesResource.UpdateRequest.ValueInputOptionEnum.USERENTERED;
            UpdateValuesResponse updateResponse = updateRequest.Execute();
        }
        /// <summary>
        /// The shape of the offline stamp file.
        /// </summary>
        public class EvvaliaVuiVe
        {
            public DateTime FirstCheckTime;
        }
        private void WriteJsonSilent()
        {
            EvvaliaVuiVe m = new EvvaliaVuiVe();
            // Local time is used here and in CheckSilentLicenseFile, so the two values compare
            // consistently.
            m.FirstCheckTime = DateTime.Now;
            var Json = Newtonsoft.Json.JsonConvert.SerializeObject(m, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(RvtSheetsToDWG.Resources.LicenseFolders.ActivateOffline, Json);
        }

        private static DateTime _firstCheckTime;
        private static void ReadJsonSilent()
        {
            string json = File.ReadAllText(RvtSheetsToDWG.Resources.LicenseFolders.ActivateOffline);
            EvvaliaVuiVe myDeserializedClass = new EvvaliaVuiVe();
            myDeserializedClass = Newtonsoft.Json.JsonConvert.DeserializeObject<EvvaliaVuiVe>(json);
            _firstCheckTime = myDeserializedClass.FirstCheckTime;
        }
    }
}
