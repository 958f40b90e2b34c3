/*
 * Reads the saved interface language and turns it into localized text. GetLanguageSet parses a
 * JSON settings file into LanguageSettings, and SetLanguageCmd turns the result into a code or an
 * empty string. Both the WPF resource loader SetLanguageDictionary and the constructors of the
 * derived text classes switch on that code. The settings file is read again on each call, so a
 * change affects every object built or dictionary loaded afterwards. UsersCareLanguage fills the
 * shared User and License fields for rating, update and licensing messages, and anything other
 * than the five known codes yields English.
 */
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;

namespace RvtSheetsToDWG.Language
{
    /// <summary>
    /// Base for the localized text classes. The User and License fields are declared here, but only
    /// UsersCareLanguage assigns them, so on a plain SetLanguage or another subclass they stay
    /// null.
    /// </summary>
    public class SetLanguage
    {
        /// <summary>
        /// Judging by their text, User1 and User2 are the rating request's title and body, and
        /// User3 and User4 are the new-version title and body.
        /// </summary>
        public String User1;
        public String User2;
        public String User3;
        public String User4;

        /// <summary>
        /// By their English text, License1 to License6 cover, in order: sign-in required, account
        /// not entitled, store server unreachable, license deactivated, license expired and license
        /// server unreachable.
        /// </summary>
        public String License1;
        public String License2;
        public String License3;
        public String License4;
        public String License5;
        public String License6;
        
        /// <summary>
        /// Assembly name used to build the pack URI. It must equal the name of the assembly that
        /// embeds the Language XAML files, or the resource cannot be found.
        /// </summary>
        private static String AssemblyName()
        {
            return "LanvoRo";
        }

        /// <summary>
        /// Shape of the settings JSON. Json.NET maps a LanguageSet key, matched without regard to
        /// case, to this field; for example {"LanguageSet":"vi"} yields "vi", and other keys are
        /// ignored.
        /// </summary>
        private class LanguageSettings
        {
            public String LanguageSet;
        }

        /// <summary>
        /// Protected, so only derived classes call it. It returns the stored code, or an empty
        /// string when the file is missing or the key is absent or null, so callers never have to
        /// handle null.
        /// </summary>
        protected static String SetLanguageCmd()
        {

            String languageSet = GetLanguageSet();

            if (String.IsNullOrEmpty(languageSet))
            {
                return String.Empty;
            }
            else
            {
                return languageSet;
            }
        }

        /// <summary>
        /// Loads the XAML dictionary for the current language and merges it into rd, the caller's
        /// resources. Each call adds another dictionary, and since WPF searches merged dictionaries
        /// from the last one added, the keys of the most recent call win.
        /// </summary>
        public void SetLanguageDictionary(ResourceDictionary rd)

        {
            string langset = SetLanguageCmd();
            ResourceDictionary dict = new ResourceDictionary();
            string shareAssembly = "pack://application:,,,/" + AssemblyName() + ";component/Language/";

            // Unknown or empty codes load en_IF.xaml, which matches the English default of the
            // text classes, so the XAML and the message strings agree on language.
            switch (langset)

            {
                case "sp":
                    dict.Source = new Uri(shareAssembly + "sp_IF.xaml", UriKind.Absolute);
                    break;
                case "fr":
                    dict.Source = new Uri(shareAssembly + "fr_IF.xaml", UriKind.Absolute);
                    break;
                case "cns":
                    dict.Source = new Uri(shareAssembly + "cns_IF.xaml", UriKind.Absolute);
                    break;
                case "cnt":
                    dict.Source = new Uri(shareAssembly + "cnt_IF.xaml", UriKind.Absolute);
                    break;
                case "vi":
                    dict.Source = new Uri(shareAssembly + "vi_IF.xaml", UriKind.Absolute);
                    break;
                default:
                    dict.Source = new Uri(shareAssembly + "en_IF.xaml", UriKind.Absolute);
                    break;
            }
            
            // The dictionary is added only after Source is set, so it already holds the loaded
            // keys when it joins rd.
            rd.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Reads the language code from the path in LanguageFolderClass.LanguageJson. With no file
        /// there, it returns an empty string without parsing any JSON.
        /// </summary>
        private static String GetLanguageSet()
        {
            if (File.Exists(RvtSheetsToDWG.Resources.LanguageFolderClass.LanguageJson))
            {
                // The whole file is read and parsed on every call; no value is cached between
                // calls.
                string jsonstring = File.ReadAllText(RvtSheetsToDWG.Resources.LanguageFolderClass.LanguageJson);
                LanguageSettings languageSettings = JsonConvert.DeserializeObject<LanguageSettings>(jsonstring);
                return languageSettings.LanguageSet;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Builds the rating, update and licensing messages in the saved language. The four parameters
    /// are inserted only into User4, so callers that need only the other texts may omit them and
    /// get empty strings in those places.
    /// </summary>
    public class UsersCareLanguage : SetLanguage
    {
        public UsersCareLanguage(String appName = "", String appVer = "", String contentString = "", String updateInfo = "")
        {
            string langset = SetLanguageCmd();
            switch (langset)
            {
                // Every case sets all ten fields, so the chosen language alone decides the text
                // and no field keeps a value from another branch.
                case "sp":
                    // Users Care
                    User1 = "¡Por favor califícanos!";
                    // The body labels three answers as Yes, No and Cancel. These button words stay
                    // in English in every language while the rest of the text is translated.
                    User2 = "Tómate un momento para calificarnos\n" +
                        "Si te gustan nuestros trabajos, califica con 5 estrellas: ☆☆☆☆☆\n" +
                        "Nos ayuda mucho. ¡Gracias!\n" +
                        "--------------------------------\n" +
                        "Yes = Califícanos ahora >>◝(ᵔᵕᵔ)◜\n" +
                        "No = Nunca (｡>_<｡)\n" +
                        "Cancel = Más tarde (｡^_^｡)";
                    User3 = "Lanzada la nueva versión de LanvoRo";
                    User4 = "La aplicación: " + appName + " tiene una nueva versión.\n" +
                        "Versión actual: " + appVer + "\n" +
                        "--------------------------------\n" +
                        "Nueva versión: " + contentString + "\n" +
                        ">>-ACTUALIZAR INFORMACIÓN-<<\n" +
                        updateInfo + "\n" +
                        "--------------------------------\n" +
                        "YES = Actualizar ahora ◝(ᵔᵕᵔ)◜\n" +
                        "NO = Más tarde (｡^_^｡)";
                    License1 = "¡Inicie sesión en su cuenta de Autodesk!\nGracias ♥";
                    License2 = "¡Su cuenta de Autodesk no tiene derecho a la aplicación!\nCompre la aplicación\nGracias ♥\n";
                    // License3 ends with a colon and a line break, so any text placed after it
                    // starts on the next line.
                    License3 = "No se puede conectar el servidor de Autodesk App Store:\n";
                    License4 = "Su licencia ha sido desactivada";
                    License5 = "Su licencia ha caducado\nRenueve la licencia.";
                    License6 = "¡No se puede conectar al servidor de licencias!\nCompruebe su conexión a Internet.";
                    break;

                case "fr":
                    // Users Care
                    User1 = "Veuillez nous évaluer\u00A0!";
                    User2 = "Veuillez prendre un moment pour nous évaluer\n" +
                        "Si vous aimez nos travaux, veuillez noter 5 étoiles\u00A0: ☆☆☆☆☆\n" +
                        "Cela nous aide beaucoup. Merci!\n" +
                        "--------------------------------\n" +
                        "Yes = Évaluez-nous maintenant >>◝(ᵔᵕᵔ)◜\n" +
                        "No = Jamais (｡>_<｡)\n" +
                        "Cancel = Plus tard (｡^_^｡)";
                    User3 = "Nouvelle version de LanvoRo publiée";
                    User4 = "L'application\u00A0: " + appName + " a une nouvelle version.\n" +
                        "Version actuelle\u00A0: " + appVer + "\n" +
                        "--------------------------------\n" +
                        "Nouvelle version\u00A0: " + contentString + "\n" +
                        ">>-MISE À JOUR DES INFORMATIONS-<<\n" +
                        updateInfo + "\n" +
                        "--------------------------------\n" +
                        "YES = Mettre à jour maintenant ◝(ᵔᵕᵔ)◜\n" +
                        "NO = Plus tard (｡^_^｡)";
                    License1 = "Veuillez vous connecter à votre compte Autodesk !\nMerci ♥";
                    License2 = "Votre compte Autodesk n'est pas autorisé à utiliser l'application\u00A0!\nVeuillez acheter l'application\nMerci ♥\n";
                    License3 = "Impossible de connecter Autodesk App Store Server\u00A0:\n";
                    License4 = "Votre licence a été désactivée";
                    License5 = "Votre licence a expiré\nVeuillez renouveler la licence.";
                    License6 = "Impossible de se connecter au serveur de licences\u00A0!\nVeuillez vérifier votre connexion Internet.";
                    break;

                case "cns":
                    // Users Care
                    User1 = "请评价我们！";
                    User2 = "请花点时间评价我们\n" +
                        "如果您喜欢我们的作品，请评价5星：☆☆☆☆☆\n" +
                        "这对我们帮助很大。 谢谢你！\n" +
                        "--------------------------------\n" +
                        "Yes = 立即评价我们 >>◝(ᵔᵕᵔ)◜\n" +
                        "No = 绝不 (｡>_<｡)\n" +
                        "Cancel = 之后 (｡^_^｡)";
                    User3 = "MLabs新版本发布";
                    User4 = "应用程序：" + appName + " 有新版本。\n" +
                        "当前版本：" + appVer + "\n" +
                        "--------------------------------\n" +
                        "新版本：" + contentString + "\n" +
                        ">>-更新信息-<<\n" +
                        updateInfo + "\n" +
                        "--------------------------------\n" +
                        "YES = 立即更新 ◝(ᵔᵕᵔ)◜\n" +
                        "NO = 稍后(｡^_^｡)";
                    License1 = "请登录您的 Autodesk 帐户！\n谢谢 ♥";
                    License2 = "您的 Autodesk 帐户无权使用该应用程序！\n请购买该应用程序\n谢谢 ♥\n";
                    License3 = "无法连接 Autodesk App Store 服务器:\n";
                    License4 = "您的许可证已被停用";
                    License5 = "您的许可证已过期\n请续订许可证。";
                    License6 = "无法连接到许可证服务器！\n请检查您的互联网连接。";
                    break;

                case "cnt":
                    // Users Care
                    User1 = "請評價我們！";
                    User2 = "請花點時間評價我們\n" +
                        "如果您喜歡我們的作品，請評價5顆星：☆☆☆☆☆\n" +
                        "這對我們幫助很大。 謝謝你！\n" +
                        "--------------------------------\n" +
                        "Yes = 立即評價我們 >>◝(ᵔᵕᵔ)◜\n" +
                        "No = 絕不 (｡>_<｡)\n" +
                        "Cancel = 之後 (｡^_^｡)";
                    User3 = "MLabs新版本發布";
                    User4 = "應用程式：" + appName + " 有新版本。\n" +
                        "當前版本：" + appVer + "\n" +
                        "--------------------------------\n" +
                        "新版本：" + contentString + "\n" +
                        ">>-更新資訊-<<\n" +
                        updateInfo + "\n" +
                        "--------------------------------\n" +
                        "YES = 立即更新 ◝(ᵔᵕᵔ)◜\n" +
                        "NO = 稍後(｡^_^｡)";
                    License1 = "請登入您的 Autodesk 帳號！\n謝謝 ♥";
                    License2 = "您的 Autodesk 帳戶無權使用該應用程式！\n請購買該應用程式\n謝謝 ♥\n";
                    License3 = "無法連線 Autodesk App Store 伺服器:\n:\n";
                    License4 = "您的授權已停用";
                    License5 = "您的許可證已過期\n請續訂許可證。";
                    License6 = "無法連接到許可證伺服器！\n請檢查您的網路連線。";
                    break;

                case "vi":
                    //Users Care
                    User1 = "Hãy đánh giá chúng tôi!";
                    User2 = "Hãy dành chút thời gian để đánh giá chúng tôi\n" +
                        "Nếu bạn thích sản phẩm của chúng tôi, vui lòng đánh giá 5 sao: ☆☆☆☆☆\n" +
                        "Nó giúp ích cho chúng tôi rất nhiều. Cảm ơn bạn!\n" +
                        "--------------------------------\n" +
                        "Yes = Đánh giá chúng tôi ngay bây giờ >>◝(ᵔᵕᵔ)◜\n" +
                        "No = Không bao giờ (｡>_<｡)\n" +
                        "Cancel = Để sau nhé (｡^_^｡)";
                    User3 = "LanvoRo phiên bản mới được phát hành";
                    User4 = "Ứng dụng: " + appName + " có phiên bản mới.\n" +
                        "Phiên bản hiện tại: " + appVer + "\n" +
                        "--------------------------------\n" +
                        "Phiên bản mới: " + contentString + "\n" +
                        ">>-CẬP NHẬT THÔNG TIN-<<\n" +
                        updateInfo + "\n" +
                        "--------------------------------\n" +
                        "YES = Cập nhật ngay ◝(ᵔᵕᵔ)◜\n" +
                        "NO = Để sau nhé (｡^_^｡)";
                    License1 = "Vui lòng đăng nhập Tài khoản Autodesk của bạn!\nCảm ơn bạn ♥";
                    License2 = "Tài khoản Autodesk của bạn không có quyền sử dụng ứng dụng!\nVui lòng mua ứng dụng\nCảm ơn bạn ♥\n";
                    License3 = "Không thể kết nối Máy chủ cửa hàng ứng dụng Autodesk:\n";
                    License4 = "Giấy phép của bạn đã bị vô hiệu hóa";
                    License5 = "Giấy phép của bạn đã hết hạn\nVui lòng gia hạn giấy phép.";
                    License6 = "Không thể kết nối với máy chủ cấp phép!\nVui lòng kiểm tra kết nối internet của bạn.";
                    break;

                // Reached for an empty code and for any code not listed above.
                default:
                    // Users Care
                    User1 = "Please rate us!";
                    User2 = "Please take a moment to rate us\n" +
                        "If you like our works, please rate 5 stars: ☆☆☆☆☆\n" +
                        "It helps us a lot. Thank you!\n" +
                        "--------------------------------\n" +
                        "Yes = Rate us now >>◝(ᵔᵕᵔ)◜\n" +
                        "No = Never (｡>_<｡)\n" +
                        "Cancel = Later (｡^_^｡)";
                    User3 = "LanvoRo new version released!";
                    // Worked example: appName "X", appVer "1.0" and contentString "1.1" give "The
                    // App: X has a new version.", then "Current Version: 1.0", a dashed rule, "New
                    // Version: 1.1", the update header, and updateInfo on its own line.
                    User4 = "The App: " + appName + " has a new version.\n" +
                        "Current Version: " + appVer + "\n" +
                        "--------------------------------\n" +
                        "New Version: " + contentString + "\n" +
                        ">>-UPDATE INFORMATION-<<\n" +
                        updateInfo + "\n" +
                        "--------------------------------\n" +
                        "YES = Update Now ◝(ᵔᵕᵔ)◜\n" +
                        "NO = Later (｡^_^｡)";
                    License1 = "Please sign in your Autodesk Account!\nThank you ♥";
                    License2 = "Your Autodesk account is not entitled for the app!\nPlease purchase the app\nThank you ♥\n";
                    License3 = "Unable to connect Autodesk App Store Server:\n";
                    License4 = "Your license has been deactivated";
                    License5 = "Your license has been expired\nPlease renew the license.";
                    License6 = "Cannot connect to the license server!\nPlease check your internet connection.";
                    break;
            }
        }
    }
}
