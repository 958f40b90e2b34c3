/*
 * Picks the six user-facing message strings in the language stored in the settings file. The
 * constructor asks the inherited SetLanguageCmd for the language code once and fills Content1
 * through Content6 from a single switch branch. Each instance therefore keeps the language that
 * was current when it was created, and later changes to the settings reach only new instances.
 */
namespace LanvoRo.Language
{
    /// <summary>
    /// Derives from SetLanguage to use its protected language lookup; the License and User fields
    /// it inherits are not assigned here.
    /// </summary>
    public class CustomAppLanguage : SetLanguage
    {
        /// <summary>
        /// Content1 to Content6 are assigned only in the constructor, and every branch sets all
        /// six, so an instance never mixes languages.
        /// </summary>
        public string Content1;
        public string Content2;
        public string Content3;
        public string Content4;
        public string Content5;
        public string Content6;
        public CustomAppLanguage() : base()
        {
            // SetLanguageCmd turns a missing file, a missing key or an empty value into
            // string.Empty, so lang is never null here and those cases reach the default branch.
            var lang = SetLanguageCmd();
            // These codes are the same ones SetLanguage.SetLanguageDictionary uses, so the strings
            // match the loaded XAML dictionary. Matching is exact and case-sensitive, so "FR" or
            // "fr-FR" falls through to English.
            switch (lang)
            {
                case "sp":
                    // Content1 has a line break: the first line is the prompt and the second says
                    // that pressing ESC gives (0, 0, 0).
                    Content1 = "ELIJA UN PUNTO DE INICIO\nPresione ESC = (0, 0, 0)";
                    Content2 = "Recargar diseño";
                    Content3 = "DISEÑO REGENERADOR";
                    Content4 = "¡PROYECTO DE AUDITORÍA!";
                    Content5 = "FUSIONAR DIBUJOS";
                    Content6 = "¡Hay un problema con el dibujo! ¡Saltar!";
                    break;
                case "fr":
                    Content1 = "CHOISISSEZ UN POINT DE DÉPART\nAppuyez sur ESC = (0, 0, 0)";
                    Content2 = "Recharger la mise en page";
                    Content3 = "RÉGÉNÉRATION DE LA DISPOSITION";
                    Content4 = "PROJET D'AUDIT !";
                    Content5 = "FUSIONNER DES DESSINS";
                    Content6 = "Il y a un problème avec le dessin ! Sauter!";
                    break;
                case "cns":
                    Content1 = "选择一个起点\n按 ESC = (0, 0, 0)";
                    Content2 = "重新加载布局";
                    Content3 = "重新布局";
                    Content4 = "审计项目！";
                    Content5 = "合并图纸";
                    Content6 = "画的有问题！ 跳过！";
                    break;
                case "cnt":
                    Content1 = "選擇一個起點\n按 ESC = (0, 0, 0)";
                    Content2 = "重新載入佈局";
                    Content3 = "重新佈局";
                    Content4 = "審計項目！";
                    Content5 = "合併圖紙";
                    Content6 = "畫的有問題！ 跳過！";
                    break;
                case "vi":
                    Content1 = "CHỌN ĐIỂM BẮT ĐẦU\nNhấn ESC = (0, 0, 0)";
                    Content2 = "Tải lại layout";
                    Content3 = "TÁI TẠO LAYOUT";
                    Content4 = "KIỂM TRA QUÁ TRÌNH!";
                    Content5 = "HỢP NHẤT BẢN VẼ";
                    Content6 = "Bản vẽ có vấn đề! Bỏ qua!";
                    break;
                case "gm":
                    Content1 = "WÄHLEN SIE EINEN STARTPUNKT\nDrücken Sie ESC = (0, 0, 0)";
                    Content2 = "Layout neu laden";
                    Content3 = "REGENERIERENDES LAYOUT";
                    Content4 = "PRÜFUNGSPROJEKT!";
                    Content5 = "ZEICHNUNGEN ZUSAMMENFÜHREN";
                    Content6 = "Es gibt ein Problem mit der Zeichnung! Überspringen!";
                    break;
                case "jp":
                    Content1 = "開始点を選択\nESC キーを押して = (0, 0, 0)";
                    Content2 = "レイアウトを再読み込み";
                    Content3 = "レイアウトを再生成中";
                    Content4 = "監査プロジェクト!";
                    Content5 = "図面を結合";
                    Content6 = "描画に問題があります。スキップしてください!";
                    break;                
                // English covers empty codes and unrecognised codes alike.
                default:
                    Content1 = "PICK A START POINT\nPress ESC = (0, 0, 0)";
                    Content2 = "Reload layout";
                    Content3 = "REGENERATING LAYOUT";
                    Content4 = "AUDITING PROJECT!";
                    Content5 = "MERGE DRAWINGS";
                    Content6 = "There's a problem with the drawing! Skip!";
                    break;
            }

        }
    }
}
