/*
 * Runs a WPF window where a user gets, renews and prices a license key for one app, keeping the
 * key in a local JSON file and its records in a Google Sheets spreadsheet. The key is built from a
 * user id and half of the app id, so the same user and app always give the same key. The
 * constructor reuses a cached key or looks the generated key up in the KeyList sheet. Getting a
 * key appends a row to KeyList, while renewal edits cells in the app's own sheet and in KeyList.
 * Every sheet request needs Init to have set the shared static service first, which GetRows and
 * GetAndAddLicData do before their requests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
using AboutMe.Lib;
using LanvoRo.Auth;
using LanvoRo.Resources;
using LanvoRo.Windows;
using Newtonsoft.Json;
using static System.IO.Path;
using static System.String;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using File = System.IO.File;
using MessageBox = System.Windows.Forms.MessageBox;

namespace LanvoRo.About
{
    public partial class GetNewLicense : MetroWindow
    {
        /// <summary>
        /// Gives the app id and the folder that WriteJson writes the cached key into.
        /// </summary>
        private readonly AboutVm _vm;

        /// <summary>
        /// Each inner list is one price row: element 0 is matched against the parsed app id in
        /// GetPrice, and elements 1, 2 and 3 are the per-key prices for the month, year and
        /// lifetime options. Leading zeros in C# integer literals do not make them octal, so 010 is
        /// ten.
        /// </summary>
        private readonly List<List<long>> _paidAnnuallyList = new List<List<long>>
        {
            new List<long> { 6536541577009512917, 002, 010, 049 }
        };

        /// <summary>
        /// Whole-number percent set by GetDiscount from the key quantity, so 10 means 10%.
        /// </summary>
        private int _discount;
        /// <summary>
        /// Number of keys ordered; it starts at 1 and goes into column B of the row appended to
        /// KeyList.
        /// </summary>
        private int _keyQuantity = 1;

        /// <summary>
        /// File name of the cached key, joined to a per-app folder in both ReadJson and WriteJson.
        /// </summary>
        private readonly string jsonfile = "generateLic.json";
        /// <summary>
        /// Shared Sheets client that each Init call replaces; UpdateCell and AddRow read it without
        /// initializing it themselves.
        /// </summary>
        private static SheetsService service;
        /// <summary>
        /// One generator shared by all RandomString calls.
        /// </summary>
        private static Random random = new Random();

        /// <summary>
        /// Sets up icons and the user identity, then loads or looks up the license key and picks
        /// the panel layout. When no cached key exists, the window does not finish opening until
        /// the KeyList sheet has been read.
        /// </summary>
        public GetNewLicense(AboutVm vm)
        {
            InitializeComponent();
            ShadowAssist.SetShadowDepth(this, ShadowDepth.Depth0);
            Icon = mlaConstraint.IconWindow;
            _vm = vm;
            _appId = vm.AppId;
            _userId = InitializeUtils.LoginUserId;

            // A login id that is missing or shorter than six characters is replaced by the
            // hardware address of the first network interface that is up, or, if that gives
            // nothing, by eight random letters and digits. Since the key starts with this id, the
            // random fallback gives a different key each time it is generated.
            if (IsNullOrEmpty(_userId) || _userId.Length < 6)
            {
                _userId = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.OperationalStatus == OperationalStatus.Up).Select(nic =>
                        nic.GetPhysicalAddress().ToString()).FirstOrDefault();
                if (IsNullOrEmpty(_userId)) _userId = RandomString(8);
            }

            CopyIcon.Source = new BitmapImage(new Uri(Combine(mlaConstraint.ResourcesFolder, "copy.png")));
            _userName = InitializeUtils.UserName;
            PaymentIcon.Source = new BitmapImage(new Uri(Combine(mlaConstraint.ResourcesFolder
                , "receive-cash.png")));

            // A cached key wins. Otherwise the generated key is shown and cached only if KeyList
            // already has a row with it for this app, so a new user sees the get-key button
            // instead.
            if (!ReadJson(vm.AppId))
            {
                var getKey = GenerateKey(_userId, vm.AppId);
                if (IsKeyActive(getKey))
                {
                    LicenseValue.Text = getKey;
                    WriteJson(vm.AppId, LicenseValue.Text);
                }
            }

            MainMrg.Text = "Using license key:\nNo need to log in to Revit\n" +
                           "Get the license key and activate.\nIf activation is successful, please pay via:";

            // Passing false selects the opening layout: the license panel with the renew button
            // when a key is shown, otherwise the get-key button.
            VisibilityCmd(false);
        }

        /// <summary>
        /// Generates the key, caches it, appends its row to KeyList, then switches to the layout
        /// shown after a request.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            GetAndAddLicData(_userName, _appId);
            VisibilityCmd(true);
        }

        /// <summary>
        /// There are three layouts. A key after a click hides the quantity panel without showing
        /// the renew button. A key without a click also shows the renew button. No key shows only
        /// the get-key button.
        /// </summary>
        private void VisibilityCmd(bool buttonClick)
        {
            if (!IsNullOrEmpty(LicenseValue.Text) & buttonClick)
            {
                LicClick.Visibility = Visibility.Collapsed;
                LicPanel.Visibility = Visibility.Visible;
                QuantityPanel.Visibility = Visibility.Hidden;
                MainMrg.Text = "If activation is successful, " +
                               "Please complete the payment via:";
                MainMrg.Background = new SolidColorBrush(Colors.Yellow);
            }
            else if (!IsNullOrEmpty(LicenseValue.Text) && !buttonClick)
            {
                LicClick.Visibility = Visibility.Collapsed;
                LicPanel.Visibility = Visibility.Visible;
                RenewButton.Visibility = Visibility.Visible;
                QuantityPanel.Visibility = Visibility.Hidden;
                MainMrg.Text = "\nIf your license code is expired, please send a renewal request.\n\n" +
                               "If activation is successful, Please complete the payment via:";
                MainMrg.Background = new SolidColorBrush(Colors.Yellow);
            }
            else
            {
                LicClick.Visibility = Visibility.Visible;
                LicPanel.Visibility = Visibility.Collapsed;
                RenewButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Opens the seller's payment page in the default browser; UseShellExecute is needed for a
        /// URL to open that way.
        /// </summary>
        private void PaypalBcm_Btn(object sender, RoutedEventArgs e)
        {
            var sInfo = new ProcessStartInfo
            {
                FileName = "https://www.paypal.com/paypalme/sampleseller",
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(sInfo);
        }

        /// <summary>
        /// Works like the other payment button, for a second payment page.
        /// </summary>
        private void Bcm_Btn(object sender, RoutedEventArgs e)
        {
            var sInfo = new ProcessStartInfo
            {
                FileName = "https://www.buymeacoffee.com/sampleseller",
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(sInfo);
        }

        /// <summary>
        /// Copies the key, then shows a "Copied!" window for about one second by sleeping the
        /// calling thread before closing it.
        /// </summary>
        private void CopyText_Btn(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(LicenseValue.Text);
            var gWd = new GuideWD();
            gWd.GuideText.Text = "Copied!";
            gWd.Show();
            gWd.Top = 100;
            Thread.Sleep(1000);
            gWd.Close();
        }

        /// <summary>
        /// Picks each character on its own from 36 upper-case letters and digits, so length 8 has
        /// 36^8 possible results.
        /// </summary>
        public static string RandomString(int length)
        {
            return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length)
                .Select(s => s[random.Next(s.Length)])
                .ToArray());
        }

        /// <summary>
        /// Serializes the key as a one-field object into the cached-key file in the app's license
        /// folder, replacing any earlier file.
        /// </summary>
        public void WriteJson(string appId, string licValue)
        {
            var evvalia = new GarvoRio
            {
                LicenseValue = licValue
            };
            var jsString = JsonConvert.SerializeObject(evvalia, Formatting.Indented);
            File.WriteAllText(Combine(LicenseFolders.AppIdFolder(_vm.AppId).FullName, jsonfile), jsString);
        }

        /// <summary>
        /// Calls Init, which also sets the shared service that later UpdateCell calls use, then
        /// reads columns A to Z of the named sheet in one blocking request. Callers treat a null or
        /// empty result as no rows.
        /// </summary>
        private static IList<IList<object>> GetRows(string sheet)
        {
            Init();
            var range = sheet + "!A:Z";
            var request = service.Spreadsheets.Values.Get(SpreadsheetId, range);
            var response = request.Execute();
            var values = response.Values;
            return response.Values;
        }

        /// <summary>
        /// A key counts as active when a KeyList row has it in column A and its column C contains
        /// this window's app id as a substring. Cells are read by index, so a row with fewer than
        /// three cells throws.
        /// </summary>
        private bool IsKeyActive(string key)
        {
            var values = GetRows("KeyList");
            if (values != null && values.Count > 0)
                foreach (var sheetValue in values)
                    if (sheetValue[0].ToString() == key && sheetValue[2].ToString().Contains(_appId))
                        return true;

            return false;
        }

        /// <summary>
        /// Looks for the cached-key file in the app-id subfolder of the About directory. It returns
        /// true and shows the key only when the file exists and parses. Any exception, including
        /// one from a file holding JSON null, is swallowed and reported as false.
        /// </summary>
        public bool ReadJson(string appId)
        {
            try
            {
                var absActFile = Combine(RootFolder.AboutDirectoryInfo.FullName, appId, jsonfile);
                if (File.Exists(absActFile))
                {
                    var jsReader = File.ReadAllText(absActFile);
                    var evvalia = new GarvoRio();
                    evvalia = JsonConvert.DeserializeObject<GarvoRio>(jsReader);
                    LicenseValue.Text = evvalia.LicenseValue;
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Recomputes the price when a period option is clicked.
        /// </summary>
        private void PriceTime_btn(object sender, RoutedEventArgs e)
        {
            GetPrice();
        }

        /// <summary>
        /// After the user confirms, renews in the app's own sheet first and then in KeyList, and
        /// each step searches for the shown key on its own.
        /// </summary>
        private void Renew_OnClick(object sender, RoutedEventArgs e)
        {
            var dialogResult = MessageBox.Show("Renew if your license is expired!", Empty,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (dialogResult == System.Windows.Forms.DialogResult.Cancel) return;
            UpdateAppIdSheet();
            UpdateKeyListSheet();
        }

        /// <summary>
        /// Finds the KeyList row whose column A equals the shown key. If column G already holds
        /// RENEWED, it shows a message and stops. Otherwise column E gets today's date, column D
        /// the period in days (31, 366 or 36600 by the checked option) and G becomes RENEWED. The
        /// local license file is then deleted, so the app must be activated again. Row numbers are
        /// the zero-based list index plus one, because the read range starts at row 1.
        /// </summary>
        private void UpdateKeyListSheet()
        {
            var values = GetRows("KeyList");
            if (values != null && values.Count > 0)
            {
                foreach (var sheetValue in values)
                    if (sheetValue[0].ToString() == LicenseValue.Text)
                    {
                        if (sheetValue[6].ToString() == "RENEWED")
                        {
                            MessageBox.Show("Your license was renewed!", Empty, MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            return;
                        }

                        UpdateCell("KeyList", "E", (values.IndexOf(sheetValue) + 1).ToString(),
                            _dateNow);
                        if (OneMonth.IsChecked == true)
                            UpdateCell("KeyList", "D", (values.IndexOf(sheetValue) + 1).ToString(),
                                "31");
                        if (OneYear.IsChecked == true)
                            UpdateCell("KeyList", "D", (values.IndexOf(sheetValue) + 1).ToString(),
                                "366");
                        if (LifeTime.IsChecked == true)
                            UpdateCell("KeyList", "D", (values.IndexOf(sheetValue) + 1).ToString(),
                                "36600");
                        UpdateCell("KeyList", "G", (values.IndexOf(sheetValue) + 1).ToString(),
                            "RENEWED");

                        if (File.Exists(LicenseFolders.AppLicenseFile(_vm.AppId)))
                            File.Delete(LicenseFolders.AppLicenseFile(_vm.AppId));

                        MessageBox.Show("The license is renewed, please activate it again.",
                            Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
            }
        }

        /// <summary>
        /// Does the same search in the sheet named after the app id, matching the key in column B.
        /// It stops with a message if column G is RENEWED or column E is "0". Otherwise D gets a
        /// UTC expiry date written as MM/dd/yyyy, for example 31 days ahead for one month, then E
        /// is set to 1 and G to RENEWED.
        /// </summary>
        private void UpdateAppIdSheet()
        {
            var values = GetRows(_vm.AppId);
            if (values != null && values.Count > 0)
            {
                foreach (var sheetValue in values)
                    if (sheetValue[1].ToString() == LicenseValue.Text)
                    {
                        if (sheetValue[6].ToString() == "RENEWED")
                        {
                            MessageBox.Show("Your license was renewed!", Empty, MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            return;
                        }
                        if (sheetValue[4].ToString() == "0")
                        {
                            MessageBox.Show("Your license was deactivated!", Empty, MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            return;
                        }

                        if (OneMonth.IsChecked == true)
                            UpdateCell(_vm.AppId, "D", (values.IndexOf(sheetValue) + 1)
                                .ToString(), DateTime.UtcNow.AddDays(31).ToString("MM/dd/yyyy"));
                        if (OneYear.IsChecked == true)
                            UpdateCell(_vm.AppId, "D", (values.IndexOf(sheetValue) + 1)
                                .ToString(), DateTime.UtcNow.AddDays(366).ToString("MM/dd/yyyy"));
                        if (LifeTime.IsChecked == true)
                            UpdateCell(_vm.AppId, "D", (values.IndexOf(sheetValue) + 1)
                                .ToString(), DateTime.UtcNow.AddDays(36600).ToString("MM/dd/yyyy"));

                        UpdateCell(_vm.AppId, "E", (values.IndexOf(sheetValue) + 1).ToString(),
                            "1");
                        UpdateCell(_vm.AppId, "G", (values.IndexOf(sheetValue) + 1).ToString(),
                            "RENEWED");
                    }
            }
        }


        /// <summary>
        /// Writes one value into one cell: sheet KeyList, column D, row 5 gives the range
        /// KeyList!D5. USER_ENTERED makes Sheets parse the text as if typed, so "31" is stored as a
        /// number and dates can be read as dates. It needs service set by an earlier Init, and
        /// request errors pass to the caller.
        /// </summary>
        private static void UpdateCell(string sheetName, string col, string row, string replacedValue)
        {
            var range = sheetName + "!" + col + row;

            var valueRange = new ValueRange();

            var oblist = new List<object>
            {
                replacedValue
            };
            valueRange.Values = new List<IList<object>> { oblist };

            var updateRequest = service.Spreadsheets.Values.Update(valueRange, SpreadsheetId, range);
            updateRequest.ValueInputOption =
                SpreadsheetsResource.ValuesResource.UpdateRequest.ValueInputOptionEnum.USERENTERED;

            var updateResponse = updateRequest.Execute();
        }

        /// <summary>
        /// Reprices on every edit of the quantity box; GetPrice ignores empty or non-numeric text.
        /// </summary>
        private void KeyQuantity_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            GetPrice();
        }

        /// <summary>
        /// The checks run in rising order and each later match overwrites the one before. So 9 keys
        /// give 0%, 10 to 49 give 10%, 50 to 99 give 15% and 100 or more give 20%. This class only
        /// ever makes the discount panel visible and never hides it.
        /// </summary>
        private void GetDiscount()
        {
            _keyQuantity = int.Parse(KeyQua.Text);
            if (_keyQuantity < 10)
            {
                _discount = 00;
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

        /// <summary>
        /// Returns without changing the shown price when the quantity is empty or non-numeric or
        /// the app id is missing. The total uses integer math: price times quantity, minus that
        /// product times the discount over 100, truncated. For a yearly price of 10 and 12 keys:
        /// 120 - 120*10/100 = 108, shown as "108$". For 55 monthly keys at 2: 110 - 1650/100 = 110
        /// - 16 = 94.
        /// </summary>
        private void GetPrice()
        {
            if (IsNullOrEmpty(KeyQua.Text)) return;
            if (!long.TryParse(KeyQua.Text, out _)) return;
            if (IsNullOrEmpty(_appId)) return;

            GetDiscount();

            // Only the row whose first element equals the app id sets the price. If several
            // options are checked, the last one wins; with none checked, the old text stays.
            foreach (var priceAnn in _paidAnnuallyList)
                if (priceAnn[0].Equals(long.Parse(_appId)))
                {
                    if (OneMonth.IsChecked == true)
                        PriceValue.Text =
                            (priceAnn[1] * _keyQuantity - (priceAnn[1] * _keyQuantity) * _discount / 100) +
                            "$";

                    if (OneYear.IsChecked == true)
                        PriceValue.Text =
                            (priceAnn[2] * _keyQuantity - (priceAnn[2] * _keyQuantity) * _discount / 100) +
                            "$";

                    if (LifeTime.IsChecked == true)
                        PriceValue.Text =
                            (priceAnn[3] * _keyQuantity - (priceAnn[3] * _keyQuantity) * _discount / 100) +
                            "$";
                }
        }

        /// <summary>
        /// Loads the service-account key file from the contents folder, limits it to the
        /// spreadsheets scope, and builds a new Sheets client on every call. If the file is
        /// missing, FileStream throws to the caller.
        /// </summary>
        private static void Init()
        {
            GoogleCredential credential;
            using (var stream = new FileStream(Combine(mlaConstraint.ContentsFolder,
                       "submit-comment-d350b5aba8ef.json"),
                       FileMode.Open, FileAccess.Read))
            {
                credential = GoogleCredential.FromStream(stream).CreateScoped(Scopes);
            }

            service = new SheetsService(new Google.Apis.Services.BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                ApplicationName = ApplicationName
            });
        }

        /// <summary>
        /// Scope that allows reading and writing spreadsheets.
        /// </summary>
        private static readonly string[] Scopes = { SheetsService.Scope.Spreadsheets };
        private static readonly string ApplicationName = "Submit Comment";
        /// <summary>
        /// Sheet that AddRow appends to; the other methods pass the sheet name directly.
        /// </summary>
        private static readonly string sheet = "KeyList";
        private static readonly string SpreadsheetId = "YOUR_SPREADSHEET_ID";
        /// <summary>
        /// Both dates are captured once, when the class is first initialized, not when a key is
        /// requested or renewed. _date goes into new rows and _dateNow into renewals.
        /// </summary>
        private static readonly string _date = DateTime.UtcNow.ToString("MM/dd/yyyy");
        private static readonly string _dateNow = DateTime.UtcNow.ToString("MM/dd/yyyy");
        /// <summary>
        /// These are static, so every window of this class shares them and each constructor
        /// overwrites them.
        /// </summary>
        private static string _appId;
        private static string _userName;
        private static readonly MNConstraint mlaConstraint = new MNConstraint();
        private static string _userId;

        /// <summary>
        /// Generates the key and fills columns A to G with key, quantity, app id, days, start date,
        /// user name and "ONL", then appends the row to KeyList. Days default to 366; the month
        /// option gives 31 and the lifetime option 36600. The key is cached locally before the
        /// append, so it stays cached even when the append fails and false is reported.
        /// </summary>
        public void GetAndAddLicData(string userName, string appID)
        {
            Init();
            LicenseValue.Text = GenerateKey(_userId, appID);
            var oblist = new List<object>
            {
                LicenseValue.Text, _keyQuantity, appID, 366, _date, userName, "ONL"
            };

            if (OneMonth.IsChecked == true)
                oblist = new List<object>
                {
                    LicenseValue.Text, _keyQuantity, appID, 031, _date, userName, "ONL"
                };
            if (LifeTime.IsChecked == true)
                oblist = new List<object>
                {
                    LicenseValue.Text, _keyQuantity, appID, 36600, _date, userName, "ONL"
                };

            WriteJson(appID, LicenseValue.Text);
            var result = AddRow(oblist);

            if (result)
                MessageBox.Show("GET KEY RESULT: " + result.ToString().ToUpper() + "\n" +
                                "Please complete the payment within 7 days."
                    , Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("GET KEY RESULT: " + result.ToString().ToUpper() + "\n" +
                                "Please check again and email me if you cannot solve the problem.",
                    Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Appends the second half of the app id to the user id; for odd lengths the middle
        /// character is included. For example, user id "ABC123" and app id "1234567" give
        /// Substring(3) = "4567" and the key "ABC1234567".
        /// </summary>
        private string GenerateKey(string userId, string appId)
        {
            return userId + appId.Substring(appId.Length / 2);
        }

        /// <summary>
        /// Appends the row after the last row of the table found in KeyList columns A to Z. Any
        /// exception, such as a network or permission error, returns false instead of passing to
        /// the caller.
        /// </summary>
        private static bool AddRow(List<object> oblist)
        {
            try
            {
                var range = sheet + "!A:Z";

                var valueRange = new ValueRange
                {
                    Values = new List<IList<object>> { oblist }
                };

                var appendRequest = service.Spreadsheets.Values.Append(valueRange, SpreadsheetId, range);
                appendRequest.ValueInputOption =
                    SpreadsheetsResource.ValuesResource.AppendRequest.ValueInputOptionEnum.USERENTERED;

                var appendReponse = appendRequest.Execute();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shape of the cached-key JSON file: one object with a LicenseValue field.
        /// </summary>
        public class GarvoRio
        {
            public string LicenseValue;
        }
    }
}
