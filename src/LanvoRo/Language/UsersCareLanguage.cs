/*
 * Fills the inherited rating, update-notice and license message strings in one of six language
 * variants, chosen by the code that SetLanguageCmd returns. The lookup runs once in the
 * constructor, so an instance keeps the language that was active when it was built, and a later
 * language change needs a new instance. The four optional arguments feed only the update notice,
 * User4, while every other string is a constant. The codes "sp", "fr", "cns", "cnt" and "vi" each
 * get their own text, and any other value falls back to English.
 */
namespace LanvoRo.Language;

/// <summary>
/// Declares no members besides the constructor; every string it sets comes from SetLanguage.
/// </summary>
public class UsersCareLanguage : SetLanguage
{
    /// <summary>
    /// The arguments default to empty strings, so new UsersCareLanguage() still builds User4, with
    /// blank slots such as "The App:  has a new version."; callers that only need the rating or
    /// license text can leave them out.
    /// </summary>
    public UsersCareLanguage(string appName = "", string appVer = "", string contentString = "",
        string updateInfo = "")
    {
        // Called once per instance; its result alone picks the branch below.
        var lang = SetLanguageCmd();
        // The default section is written first but is taken only when no case label matches, so
        // the order of the sections has no effect. Matching is exact and case-sensitive, so a code
        // such as "FR" or "Sp" gets the English text.
        switch (lang)
        {
            default:
                // User1 and User3 are short titles, and User2 and User4 are the longer bodies that
                // go with them; each branch sets all four with the same meaning.
                User1 = "Please rate us!";
                // The words Yes, No and Cancel stay in English in every branch, and only the
                // explanation after each one is translated.
                User2 = "Please take a moment to rate us\n" +
                        "If you like our works, please rate 5 stars: ☆☆☆☆☆\n" +
                        "It helps us a lot. Thank you!\n--------------------------------\n" +
                        "Yes = Rate us now >>◝(ᵔᵕᵔ)◜\n" +
                        "No = Never (｡>_<｡)\n" +
                        "Cancel = Later (｡^_^｡)";
                User3 = "LanvoRo new version released!";
                // Interpolation happens here, once. For example, with appName "X", appVer "1.0",
                // contentString "1.1" and updateInfo "Fixes", the text reads "The App: X has a new
                // version.", "Current Version: 1.0", a dashed rule, "New Version: 1.1", the header
                // line, "Fixes", another rule, then the YES and NO lines.
                User4 = $"The App: {appName} has a new version.\n" +
                        $"Current Version: {appVer}" + "\n--------------------------------" +
                        $"\nNew Version: {contentString}\n>>-UPDATE INFORMATION-<<\n{updateInfo}\n" +
                        $"--------------------------------" +
                        $"\nYES = Update Now ◝(ᵔᵕᵔ)◜" + $"\nNO = Later (｡^_^｡)";

                //License
                License1 = "Please sign in your Autodesk Account!\n" +
                           "Thank you ♥";
                // Unlike License1, this message ends with a line break, so any text placed after
                // it starts on a new line.
                License2 = "Your Autodesk account is not entitled for the app!\n" +
                           "Please purchase the app\n" +
                           "Thank you ♥\n";
                // Ends with a colon and a line break, so text appended after it follows on its own
                // line below the heading.
                License3 = "Unable to connect Autodesk App Store Server:\n";
                // License4 and License5 cover a deactivated license and an expired license, and
                // the expired message adds a request to renew.
                License4 = "Your license has been deactivated";
                License5 = "Your license has been expired\nPlease renew the license.";
                // License6 is the connection-failure message, separate from License3, which names
                // the app store server.
                License6 = "Cannot connect to the license server!\n" +
                           "Please check your internet connection.";
                break;
            // Each branch assigns the same ten members as the default; a member left out of one
            // branch is not set by this constructor for that language, so a new message must be
            // added to all six sections.
            case "sp":
                User1 = "¡Por favor califícanos!";
                User2 = "Tómate un momento para calificarnos\n" +
                        "Si te gustan nuestros trabajos, califica con 5 estrellas: ☆☆☆☆☆\n" +
                        "Nos ayuda mucho. ¡Gracias!\n--------------------------------\n" +
                        "Yes = Califícanos ahora >>◝(ᵔᵕᵔ)◜\n" +
                        "No = Nunca (｡>_<｡)\n" +
                        "Cancel = Más tarde (｡^_^｡)";
                User3 = "Lanzada la nueva versión de LanvoRo";
                // Keeps the English layout exactly, with the same rules, placeholders and YES/NO
                // lines, so only the labels differ between languages.
                User4 = $"La aplicación: {appName} tiene una nueva versión.\n" +
                        $"Versión actual: {appVer}" + "\n--------------------------------" +
                        $"\nNueva versión: {contentString}\n>>-ACTUALIZAR INFORMACIÓN-<<\n{updateInfo}\n" +
                        $"--------------------------------" +
                        $"\nYES = Actualizar ahora ◝(ᵔᵕᵔ)◜" + $"\nNO = Más tarde (｡^_^｡)";

                //License
                License1 = "¡Inicie sesión en su cuenta de Autodesk!\n" +
                           "Gracias ♥";
                License2 = "¡Su cuenta de Autodesk no tiene derecho a la aplicación!\n" +
                           "Compre la aplicación\n" +
                           "Gracias ♥\n";
                License3 = "No se puede conectar el servidor de Autodesk App Store:\n";
                License4 = "Su licencia ha sido desactivada";
                License5 = "Su licencia ha caducado\nRenueve la licencia.";
                License6 = "¡No se puede conectar al servidor de licencias!\n" +
                           "Compruebe su conexión a Internet.";
                break;
            // The French strings keep a space before colons and exclamation marks, following
            // French typography.
            case "fr":
                User1 = "Veuillez nous évaluer !";
                User2 = "Veuillez prendre un moment pour nous évaluer\n" +
                        "Si vous aimez nos travaux, veuillez noter 5 étoiles : ☆☆☆☆☆\n" +
                        "Cela nous aide beaucoup. Merci!\n--------------------------------\n" +
                        "Yes = Évaluez-nous maintenant >>◝(ᵔᵕᵔ)◜\n" +
                        "No = Jamais (｡>_<｡)\n" +
                        "Cancel = Plus tard (｡^_^｡)";
                User3 = "Nouvelle version de LanvoRo publiée";
                User4 = $"L'application : {appName} a une nouvelle version.\n" +
                        $"Version actuelle : {appVer}" + "\n--------------------------------" +
                        $"\nNouvelle version : {contentString}\n>>-MISE À JOUR DES INFORMATIONS-<<\n{updateInfo}\n" +
                        $"--------------------------------" +
                        $"\nYES = Mettre à jour maintenant ◝(ᵔᵕᵔ)◜" + $"\nNO = Plus tard (｡^_^｡)";

                //License
                License1 = "Veuillez vous connecter à votre compte Autodesk !\n" +
                           "Merci ♥";
                License2 = "Votre compte Autodesk n'est pas autorisé à utiliser l'application !\n" +
                           "Veuillez acheter l'application\n" +
                           "Merci ♥\n";
                License3 = "Impossible de connecter Autodesk App Store Server :\n";
                License4 = "Votre licence a été désactivée";
                License5 = "Votre licence a expiré\nVeuillez renouveler la licence.";
                License6 = "Impossible de se connecter au serveur de licences !\n" +
                           "Veuillez vérifier votre connexion Internet.";
                break;
            // "cns" selects the text in simplified Chinese characters, and "cnt" below selects
            // traditional characters.
            case "cns":
                User1 = "请评价我们！";
                User2 = "请花点时间评价我们\n" +
                        "如果您喜欢我们的作品，请评价5星：☆☆☆☆☆\n" +
                        "这对我们帮助很大。 谢谢你！\n--------------------------------\n" +
                        "Yes = 立即评价我们 >>◝(ᵔᵕᵔ)◜\n" +
                        "No = 绝不 (｡>_<｡)\n" +
                        "Cancel = 之后 (｡^_^｡)";
                User3 = "MLabs新版本发布";
                User4 = $"应用程序：{appName} 有新版本。\n" +
                        $"当前版本：{appVer}" + "\n--------------------------------" +
                        $"\n新版本：{contentString}\n>>-更新信息-<<\n{updateInfo}\n" +
                        $"--------------------------------" +
                        $"\nYES = 立即更新 ◝(ᵔᵕᵔ)◜" + $"\nNO = 稍后(｡^_^｡)";

                //License
                License1 = "请登录您的 Autodesk 帐户！\n" +
                           "谢谢 ♥";
                License2 = "您的 Autodesk 帐户无权使用该应用程序！\n" +
                           "请购买该应用程序\n" +
                           "谢谢 ♥\n";
                License3 = "无法连接 Autodesk App Store 服务器:\n";
                License4 = "您的许可证已被停用";
                License5 = "您的许可证已过期\n请续订许可证。";
                License6 = "无法连接到许可证服务器！\n" +
                           "请检查您的互联网连接。";
                break;
            // Mirrors the "cns" branch line for line, with traditional characters and regional
            // word choices.
            case "cnt":
                User1 = "請評價我們！";
                User2 = "請花點時間評價我們\n" +
                        "如果您喜歡我們的作品，請評價5顆星：☆☆☆☆☆\n" +
                        "這對我們幫助很大。 謝謝你！\n--------------------------------\n" +
                        "Yes = 立即評價我們 >>◝(ᵔᵕᵔ)◜\n" +
                        "No = 絕不 (｡>_<｡)\n" +
                        "Cancel = 之後 (｡^_^｡)";
                User3 = "MLabs新版本發布";
                User4 = $"應用程式：{appName} 有新版本。\n" +
                        $"當前版本：{appVer}" + "\n--------------------------------" +
                        $"\n新版本：{contentString}\n>>-更新資訊-<<\n{updateInfo}\n" +
                        $"--------------------------------" +
                        $"\nYES = 立即更新 ◝(ᵔᵕᵔ)◜" + $"\nNO = 稍後(｡^_^｡)";

                //License
                License1 = "請登入您的 Autodesk 帳號！\n" +
                           "謝謝 ♥";
                License2 = "您的 Autodesk 帳戶無權使用該應用程式！\n" +
                           "請購買該應用程式\n" +
                           "謝謝 ♥\n";
                License3 = "無法連線 Autodesk App Store 伺服器:\n:\n";
                License4 = "您的授權已停用";
                License5 = "您的許可證已過期\n請續訂許可證。";
                License6 = "無法連接到許可證伺服器！\n" +
                           "請檢查您的網路連線。";
                break;
            // Vietnamese text; the placeholders in User4 sit in the same positions as in the other
            // branches.
            case "vi":
                User1 = "Hãy đánh giá chúng tôi!";
                User2 = "Hãy dành chút thời gian để đánh giá chúng tôi\n" +
                        "Nếu bạn thích sản phẩm của chúng tôi, vui lòng đánh giá 5 sao: ☆☆☆☆☆\n" +
                        "Nó giúp ích cho chúng tôi rất nhiều. Cảm ơn bạn!\n--------------------------------\n" +
                        "Yes = Đánh giá chúng tôi ngay bây giờ >>◝(ᵔᵕᵔ)◜\n" +
                        "No = Không bao giờ (｡>_<｡)\n" +
                        "Cancel = Để sau nhé (｡^_^｡)";
                User3 = "LanvoRo phiên bản mới được phát hành";
                User4 = $"Ứng dụng: {appName} có phiên bản mới.\n" +
                        $"Phiên bản hiện tại: {appVer}" + "\n--------------------------------" +
                        $"\nPhiên bản mới: {contentString}\n>>-CẬP NHẬT THÔNG TIN-<<\n{updateInfo}\n" +
                        $"--------------------------------" +
                        $"\nYES = Cập nhật ngay ◝(ᵔᵕᵔ)◜" + $"\nNO = Để sau nhé (｡^_^｡)";

                //License
                License1 = "Vui lòng đăng nhập Tài khoản Autodesk của bạn!\n" +
                           "Cảm ơn bạn ♥";
                License2 = "Tài khoản Autodesk của bạn không có quyền sử dụng ứng dụng!\n" +
                           "Vui lòng mua ứng dụng\n" +
                           "Cảm ơn bạn ♥\n";
                License3 = "Không thể kết nối Máy chủ cửa hàng ứng dụng Autodesk:\n";
                License4 = "Giấy phép của bạn đã bị vô hiệu hóa";
                License5 = "Giấy phép của bạn đã hết hạn\nVui lòng gia hạn giấy phép.";
                License6 = "Không thể kết nối với máy chủ cấp phép!\n" +
                           "Vui lòng kiểm tra kết nối internet của bạn.";
                // Every section ends with break, as C# requires, so no branch falls through into
                // the next one.
                break;
        }
    }
}
