/*
 * A WPF window that issues and renews license keys for one app id, using a Google Sheets
 * spreadsheet as the key registry. The constructor settles a user id, then either restores a saved
 * key from a local JSON file or rebuilds the expected key and keeps it only if the KeyList sheet
 * already lists it. Getting a key generates it, saves it locally and appends a row to KeyList.
 * Renewing rewrites the expiry, status and renewal columns in the per-app sheet and in KeyList.
 * Price and discount are recomputed from the quantity box and the checked period, and all sheet
 * calls share one static service that Init must create first.
 */
using AboutMe.Lib;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using QuateVik;
using LanvoRo.Windows;
using MNConstraint = LanvoRo.Resources.MNConstraint;
using Newtonsoft.Json;
using MessageBox = System.Windows.Forms.MessageBox;
using Path = System.IO.Path;
using Application = System.Windows.Application;

namespace AboutMe
{
    public partial class GetNewLicense : MetroWindow
    {
        /// <summary>
        /// Supplies the app id and locates the per-app license folder.
        /// </summary>
        private readonly AboutVm _vm;
        /// <summary>
        /// Each inner list is an app id followed by the one-month, one-year and lifetime prices, in
        /// that order; GetPrice matches the first element against the parsed app id and picks index
        /// 1, 2 or 3.
        /// </summary>
        private readonly List<List<long>> _paidAnnuallyList = new List<List<long>>
        {
            new List<long> { 9010930161772639103L, 2, 10, 49 }
        };

        /// <summary>
        /// Defaults to 1, so a key requested before any quantity is typed records one key.
        /// </summary>
        private int _keyQuantity = 1;
        /// <summary>
        /// Percentage set by GetDiscount: 0, 10, 15 or 20.
        /// </summary>
        private int _discount;
        private static readonly MNConstraint mlaConstraint = new MNConstraint();

        public GetNewLicense(AboutVm vm)
        {
            InitializeComponent();
            MaterialDesignThemes.Wpf.ShadowAssist.SetShadowDepth(this, MaterialDesignThemes.Wpf.ShadowDepth.Depth0);
            Icon = mlaConstraint.IconWindow;
            _vm = vm;
            _appId = vm.AppId;
            _userId = InitializeUtils.LoginUserId;
            // A login id that is missing or shorter than six characters is replaced, because it
            // becomes the prefix of the generated key.
            if (string.IsNullOrEmpty(_userId) || _userId.Length < 6)
            {
                // Falls back to the MAC address of the first network interface that is up;
                // FirstOrDefault yields null when none is up.
                _userId = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                    .Select(nic => nic.GetPhysicalAddress().ToString())
                    .FirstOrDefault();
                // The last resort is eight random letters and digits, so the id differs between
                // runs.
                if (string.IsNullOrEmpty(_userId)) _userId = RandomString(8);
            }

            CopyIcon.Source = new BitmapImage(new System.Uri(Path.Combine(mlaConstraint.ResourcesFolder, "copy.png")));
            _userName = InitializeUtils.UserName;
            PaymentIcon.Source = new BitmapImage(
                new System.Uri(Path.Combine(mlaConstraint.ResourcesFolder, "receive-cash.png")));
            // When no saved key loads, the key this user would have been given is rebuilt, then
            // shown and cached locally only if KeyList already holds it for this app, so later
            // openings skip the sheet query.
            if (!ReadJson(vm.AppId))
            {
                var key = GenerateKey(_userId, vm.AppId);
                if (IsKeyActive(key))
                {
                    LicenseValue.Text = key;
                    WriteJson(vm.AppId, LicenseValue.Text);
                }
            }

            MainMrg.Text = "Using license key:\nNo need to log in to Revit\nGet the license key and activate.\nIf activation is successful, please pay via:";
            // Passing false selects the layout for an existing key, or the request layout when the
            // box is still empty.
            VisibilityCmd(false);
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The key is generated, stored and registered first, so VisibilityCmd sees a non-empty
            // key and switches to the payment layout.
            GetAndAddLicData(_userName, _appId);
            VisibilityCmd(true);
        }

        /// <summary>
        /// Chooses among three layouts: a fresh key after a click (payment prompt), a key known at
        /// startup (payment prompt plus renew button), or no key (request button only). The first
        /// test uses the non-short-circuit &amp; operator; with bool operands both sides are
        /// evaluated and the result equals &amp;&amp;.
        /// </summary>
        private void VisibilityCmd(bool buttonClick)
        {
            if (!string.IsNullOrEmpty(LicenseValue.Text) & buttonClick)
            {
                LicClick.Visibility = Visibility.Collapsed;
                LicPanel.Visibility = Visibility.Visible;
                QuantityPanel.Visibility = Visibility.Hidden;
                MainMrg.Text =
                    "If activation is successful, Please complete the payment via:";
                MainMrg.Background = new SolidColorBrush(Colors.Yellow);
            }
            else if (!string.IsNullOrEmpty(LicenseValue.Text) && !buttonClick)
            {
                LicClick.Visibility = Visibility.Collapsed;
                LicPanel.Visibility = Visibility.Visible;
                RenewButton.Visibility = Visibility.Visible;
                QuantityPanel.Visibility = Visibility.Hidden;
                MainMrg.Text =
                    "\nIf your license code is expired, please send a renewal request.\n\nIf activation is successful, Please complete the payment via:";
                MainMrg.Background = new SolidColorBrush(Colors.Yellow);
            }
            else
            {
                LicClick.Visibility = Visibility.Visible;
                LicPanel.Visibility = Visibility.Collapsed;
                RenewButton.Visibility = Visibility.Collapsed;
            }
        }

        private void PaypalBcm_Btn(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(@"https://www.paypal.com/paypalme/sampleseller");
        }

        private void Bcm_Btn(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(@"https://www.buymeacoffee.com/sampleseller");
        }

        private void CopyText_Btn(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(LicenseValue.Text);
            // Shows a "Copied!" notice, waits one second on the calling thread, then closes it.
            var guideWd = new GuideWD();
            guideWd.GuideText.Text = "Copied!";
            guideWd.Show();
            guideWd.Top = 100;
            System.Threading.Thread.Sleep(1000);
            guideWd.Close();
        }

        public static string RandomString(int length)
        {
            // Each character is drawn independently from the 36 upper-case letters and digits
            // using the shared static Random.
            return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length).Select(s => s[Random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Shape of generateLic.json: a single field holding the key.
        /// </summary>
        public class GarvoRio
        {
            public string LicenseValue;
        }

        public void WriteJson(string appId, string licValue)
        {
            // Overwrites generateLic.json in the app's folder, which is created if absent; the
            // path comes from the view model's app id.
            var mulConfigure = new GarvoRio { LicenseValue = licValue };
            var mainConfig = JsonConvert.SerializeObject(mulConfigure, Formatting.Indented);
            File.WriteAllText(Path.Combine(LicenseFolders.AppIdFolder(_vm.AppId).FullName, jsonfile),
                mainConfig);
        }

        private readonly string jsonfile = "generateLic.json";


        private static readonly Random Random = new Random();
        /// <summary>
        /// Static and formatted once, so it is the UTC date when the class was first used, not when
        /// Renew is clicked.
        /// </summary>
        private static readonly string _dateNow = DateTime.UtcNow.ToString("MM/dd/yyyy");

        private static readonly string[] Scopes = { SheetsService.Scope.Spreadsheets };
        private static readonly string ApplicationName = "Submit Comment";
        private static readonly string sheet = "KeyList";
        private static readonly string SpreadsheetId = "YOUR_SPREADSHEET_ID";
        /// <summary>
        /// Created by Init; UpdateCell and AddRow use it without initializing, so they depend on a
        /// prior GetRows or Init.
        /// </summary>
        private static SheetsService service;
        /// <summary>
        /// These three are static, so the values set by the most recent constructor apply to every
        /// instance.
        /// </summary>
        private static string _appId;
        private static string _userName;
        private static string _userId;
        /// <summary>
        /// Written into column E of new KeyList rows, in month/day/year order.
        /// </summary>
        private static readonly string _date = DateTime.UtcNow.ToString("MM/dd/yyyy");

        /// <summary>
        /// Re-creates the client, then reads columns A to Z of the named sheet; Values is null when
        /// the range is empty, which callers check.
        /// </summary>
        private static IList<IList<object>> GetRows(string sheet)
        {
            Init();
            var id = sheet + "!A:Z";
            var request = service.Spreadsheets.Values.Get(SpreadsheetId, id);
            var response = request.Execute();
            var values = response.Values;
            return response.Values;
        }

        private bool IsKeyActive(string key)
        {
            // Column A holds the key and column C the app id; a row counts only when the key
            // matches exactly and column C contains the app id. The first match returns true.
            var values = GetRows("KeyList");
            if (values != null && values.Count > 0)
                foreach (var row in values.Where(row => row[0].ToString() == key && row[2].ToString().Contains(_appId)))
                    return true;
            return false;
        }

        /// <summary>
        /// Returns true only when the file exists and parses; any exception while reading or
        /// parsing is swallowed and reported as false.
        /// </summary>
        public bool ReadJson(string appId)
        {
            try
            {
                // The same path WriteJson writes to: the About folder, then the app id, then
                // generateLic.json.
                var json = Path.Combine(RootFolder.AboutDirectoryInfo.FullName, appId, jsonfile);
                if (File.Exists(json))
                {
                    var txtJson = File.ReadAllText(json);
                    var combin = new GarvoRio();
                    combin = JsonConvert.DeserializeObject<GarvoRio>(txtJson);
                    LicenseValue.Text = combin.LicenseValue;
                    return true;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }

        private void PriceTime_btn(object sender, RoutedEventArgs e)
        {
            GetPrice();
        }

        private void Renew_OnClick(object sender, RoutedEventArgs e)
        {
            // Cancel stops here; OK updates the per-app sheet before KeyList, and each update
            // stops for its own sheet if the row is already marked renewed.
            var result = MessageBox.Show("Renew if your license is expired!", string.Empty,
                            System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question);
            if (result == System.Windows.Forms.DialogResult.Cancel) return;
            UpdateAppIdSheet();
            UpdateKeyListSheet();
        }

        /// <summary>
        /// Matches KeyList rows on column A. RENEWED in column G blocks a second renewal; otherwise
        /// column E gets the stored date, column D the day count for the checked period and column
        /// G RENEWED, and the local license file is deleted so the key must be activated again.
        /// </summary>
        private void UpdateKeyListSheet()
        {
            var values = GetRows("KeyList");
            if (values != null && values.Count > 0)
                foreach (var row in values.Where(row => row[0].ToString() == LicenseValue.Text))
                {
                    if (row[6].ToString() == "RENEWED")
                    {
                        MessageBox.Show("Your license was renewed!", string.Empty, System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }

                    // IndexOf is zero-based while the range starts at sheet row 1, so adding 1
                    // gives the sheet row: a match at index 4 writes to row 5.
                    UpdateCell("KeyList", "E", (values.IndexOf(row) + 1).ToString(), _dateNow);
                    if (OneMonth.IsChecked == true)
                        UpdateCell("KeyList", "D", (values.IndexOf(row) + 1).ToString(), "31");

                    if (OneYear.IsChecked == true)
                        UpdateCell("KeyList", "D", (values.IndexOf(row) + 1).ToString(), "366");

                    if (LifeTime.IsChecked == true)
                        UpdateCell("KeyList", "D", (values.IndexOf(row) + 1).ToString(), "36600");

                    UpdateCell("KeyList", "G", (values.IndexOf(row) + 1).ToString(), "RENEWED");
                    if (File.Exists(LicenseFolders.AppLicenseFile(_vm.AppId)))
                        File.Delete(LicenseFolders.AppLicenseFile(_vm.AppId));
                    MessageBox.Show("The license is renewed, please activate it again.", string.Empty, System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
        }

        /// <summary>
        /// Rows in the sheet named after the app id are matched on column B. RENEWED in column G or
        /// "0" in column E stops with a message; otherwise column D gets today plus 31, 366 or
        /// 36600 days, column E becomes "1" and column G RENEWED.
        /// </summary>
        private void UpdateAppIdSheet()
        {
            var values = GetRows(_vm.AppId);
            if (values != null && values.Count > 0)
                foreach (var row in values.Where(row => row[1].ToString() == LicenseValue.Text))
                {
                    if (row[6].ToString() == "RENEWED")
                    {
                        MessageBox.Show("Your license was renewed!", string.Empty, System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }

                    if (row[4].ToString() == "0")
                    {
                        MessageBox.Show("Your license was deactivated!", string.Empty, System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }

                    if (OneMonth.IsChecked == true)
                        UpdateCell(_vm.AppId, "D", (values.IndexOf(row) + 1).ToString(),
                            DateTime.UtcNow.AddDays(31).ToString("MM/dd/yyyy"));
                    if (OneYear.IsChecked == true)
                        UpdateCell(_vm.AppId, "D", (values.IndexOf(row) + 1).ToString(),
                            DateTime.UtcNow.AddDays(366).ToString("MM/dd/yyyy"));
                    if (LifeTime.IsChecked == true)
                        UpdateCell(_vm.AppId, "D", (values.IndexOf(row) + 1).ToString(),
                            DateTime.UtcNow.AddDays(36600).ToString("MM/dd/yyyy"));

                    UpdateCell(_vm.AppId, "E", (values.IndexOf(row) + 1).ToString(), "1");
                    UpdateCell(_vm.AppId, "G", (values.IndexOf(row) + 1).ToString(), "RENEWED");
                }
        }

        /// <summary>
        /// Builds an A1 reference such as KeyList!E5 and writes one value there; USER_ENTERED makes
        /// the sheet parse it as if typed, so dates and numbers become typed values rather than
        /// text.
        /// </summary>
        private static void UpdateCell(string sheetName, string col, string row, string replacedValue)
        {
            var newCell = sheetName + "!" + col + row;
            var objNeedsUpdate = new ValueRange();

            var oblist = new List<object>
            {
                replacedValue
            };
            objNeedsUpdate.Values = new List<IList<object>> { oblist };
            var update = service.Spreadsheets.Values.Update(objNeedsUpdate, SpreadsheetId, newCell);
            update.ValueInputOption =
                SpreadsheetsResource.ValuesResource.UpdateRequest.ValueInputOptionEnum.USERENTERED;
            var updateResponse = update.Execute();
        }

        private void KeyQuantity_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            GetPrice();
        }

        private void GetDiscount()
        {
            // Runs only after GetPrice has checked the text with long.TryParse.
            _keyQuantity = int.Parse(KeyQua.Text);
            // The checks run in ascending order and later ones overwrite earlier ones, so 120 keys
            // end at 20%, 60 at 15%, 10 to 49 at 10% and fewer than 10 at 0%. The panel is only
            // ever made visible here, never hidden.
            if (_keyQuantity < 10)
            {
                _discount = 0;
                Discount.Text = _discount + "%";
            }

            if (_keyQuantity >= 10)
            {
                DiscountPanel.Visibility = Visibility.Visible;
                _discount = 10;
                Discount.Text = _discount + "%";
            }

            if (_keyQuantity >= 50)
            {
                DiscountPanel.Visibility = Visibility.Visible;
                _discount = 15;
                Discount.Text = _discount + "%";
            }

            if (_keyQuantity >= 100)
            {
                DiscountPanel.Visibility = Visibility.Visible;
                _discount = 20;
                Discount.Text = _discount + "%";
            }
        }

        private void GetPrice()
        {
            // Returns silently on an empty or non-numeric quantity or a missing app id, leaving
            // the previous price shown.
            if (string.IsNullOrEmpty(KeyQua.Text)) return;
            if (!long.TryParse(KeyQua.Text, out _)) return;
            if (string.IsNullOrEmpty(_appId)) return;
            GetDiscount();

            // Price is base times quantity minus the discount, in truncating long arithmetic: one
            // month, 12 keys, 10% gives 24 - 240/100 = 24 - 2 = 22$; one year, 50 keys, 15% gives
            // 500 - 75 = 425$. If several periods are checked, the later one wins.
            foreach (var paidList in _paidAnnuallyList.Where(paid => paid[0].Equals(long.Parse(_appId))))
            {
                if (OneMonth.IsChecked == true)
                    PriceValue.Text = paidList[1] * _keyQuantity - paidList[1] * _keyQuantity * _discount / 100 + "$";
                if (OneYear.IsChecked == true)
                    PriceValue.Text = paidList[2] * _keyQuantity - paidList[2] * _keyQuantity * _discount / 100 + "$";
                if (LifeTime.IsChecked == true)
                    PriceValue.Text = paidList[3] * _keyQuantity - paidList[3] * _keyQuantity * _discount / 100 + "$";
            }
        }

        /// <summary>
        /// Loads the service-account key file from the contents folder, scopes it to spreadsheets
        /// and replaces the shared service; runs before every read and every key request.
        /// </summary>
        private static void Init()
        {
            GoogleCredential credential;

            using (var stream =
                   new FileStream(Path.Combine(mlaConstraint.ContentsFolder, "YOUR_SERVICE_ACCOUNT_KEY.json"),
                       FileMode.Open, FileAccess.Read))
            {
                credential = GoogleCredential.FromStream(stream).CreateScoped(Scopes);
            }

            service = new SheetsService(new Google.Apis.Services.BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                ApplicationName = ApplicationName,
            });
        }

        /// <summary>
        /// The KeyList row is key, quantity, app id, days, date, user name and a fixed status tag
        /// in column G. Days default to 366, and a checked one-month or lifetime box overrides
        /// them. The key is saved locally before the sheet append, so it stays even if the append
        /// fails.
        /// </summary>
        public void GetAndAddLicData(string userName, string appID)
        {
            Init();
            LicenseValue.Text = GenerateKey(_userId, appID);
            var rangeData = new List<object>
            {
                LicenseValue.Text, _keyQuantity, appID, 366, _date, userName, "ONL"
            };
            if (OneMonth.IsChecked == true)
                rangeData = new List<object>
                {
                    LicenseValue.Text, _keyQuantity, appID, 31, _date, userName, "ONL"
                };
            if (LifeTime.IsChecked == true)
                rangeData = new List<object>
                {
                    LicenseValue.Text, _keyQuantity, appID, 36600, _date, userName, "ONL"
                };
            WriteJson(appID, LicenseValue.Text);

            var result = AddRow(rangeData);
            if (result)
                MessageBox.Show("GET KEY RESULT: " + result.ToString().ToUpper() + "\nPlease complete the payment within 7 days.",
                    string.Empty, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            else
                MessageBox.Show("GET KEY RESULT: " + result.ToString().ToUpper()
                                                         + "\nPlease check again and email me if you cannot solve the problem.", string.Empty,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Appends the second half of the app id to the user id: for user id ABC123 and app id
        /// 12345678, Substring(4) gives 5678 and the key is ABC1235678. With an odd length the
        /// extra character falls in the second half.
        /// </summary>
        private string GenerateKey(string userId, string appId)
        {
            return userId + appId.Substring(appId.Length / 2);
        }

        /// <summary>
        /// Appends the row after the last filled row of KeyList's A:Z range; any exception returns
        /// false, and the caller reports that to the user.
        /// </summary>
        private static bool AddRow(List<object> oblist)
        {
            try
            {
                var rangeData = sheet + "!A:Z";
                var valueRange = new ValueRange
                {
                    Values = new List<IList<object>> { oblist }
                };

                var appendRequest = service.Spreadsheets.Values.Append(valueRange, SpreadsheetId, rangeData);
                appendRequest.ValueInputOption =
                    SpreadsheetsResource.ValuesResource.AppendRequest.ValueInputOptionEnum.USERENTERED;
                var appendResponse = appendRequest.Execute();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
