/*
 * Picks the user-facing text for the layout commands in one of six languages. The constructor asks
 * the inherited SetLanguageCmd for the saved language code and fills Content1 to Content6 with the
 * matching strings. A new instance therefore reflects the setting at construction time, and a
 * changed setting needs a new instance. The User and License fields inherited from SetLanguage are
 * not set here and keep their default null.
 */
using System;

namespace RvtSheetsToDWG.Language
{
    public class CustomAppLanguage : SetLanguage
    {
        //SetCommand
        public String Content1;
        public String Content2;

        //Regen
        public String Content3;
        public String Content4;
        public String Content5;
        public String Content6;

        public CustomAppLanguage()
        {
            string langset = SetLanguageCmd();
            // Codes are matched exactly and case-sensitively. An empty code, from a missing
            // settings file or a missing value, falls to the English default, and so does any
            // unknown code such as "en" or "FR".
            switch (langset)
            {
                case "sp":
                    //Layout - SetCommand
                    Content1 = "ELIJA UN PUNTO DE INICIO\nPresione ESC = (0, 0, 0)";
                    Content2 = "Recargar diseño";
                    //Regen - Application-related document and command content
                    Content3 = "DISEÑO REGENERADOR";
                    Content4 = "¡PROYECTO DE AUDITORÍA!";

                    //Merge drawings
                    Content5 = "FUSIONAR DIBUJOS";
                    Content6 = "¡Hay un problema con el dibujo! ¡Saltar!";
                    break;

                case "fr":
                    //Layout - SetCommand
                    Content1 = "CHOISISSEZ UN POINT DE DÉPART\nAppuyez sur ESC = (0, 0, 0)";
                    Content2 = "Recharger la mise en page";

                    //Regen - Application-related document and command content
                    Content3 = "RÉGÉNÉRATION DE LA DISPOSITION";
                    Content4 = "PROJET D'AUDIT !";

                    //Merge drawings
                    Content5 = "FUSIONNER DES DESSINS";
                    Content6 = "Il y a un problème avec le dessin ! Sauter!";
                    break;

                case "cns":
                    //Layout - SetCommand
                    Content1 = "选择一个起点\n按 ESC = (0, 0, 0)";
                    Content2 = "重新加载布局";

                    //Regen - Application-related document and command content
                    Content3 = "重新布局";
                    Content4 = "审计项目！";

                    //Merge drawings
                    Content5 = "合并图纸";
                    Content6 = "画的有问题！ 跳过！";
                    break;

                // The "cns" case holds simplified Chinese text and "cnt" holds traditional Chinese
                // text; apart from the script, the two cases carry the same set of messages.
                case "cnt":
                    //Layout - SetCommand
                    Content1 = "選擇一個起點\n按 ESC = (0, 0, 0)";
                    Content2 = "重新載入佈局";

                    //Regen - Application-related document and command content
                    Content3 = "重新佈局";
                    Content4 = "審計項目！";

                    //Merge drawings
                    Content5 = "合併圖紙";
                    Content6 = "畫的有問題！ 跳過！";
                    break;

                case "vi":
                    //Layout - SetCommand
                    Content1 = "CHỌN ĐIỂM BẮT ĐẦU\nNhấn ESC = (0, 0, 0)";
                    Content2 = "Tải lại layout";

                    //Regen - Application-related document and command content
                    Content3 = "TÁI TẠO LAYOUT";
                    Content4 = "KIỂM TRA QUÁ TRÌNH!";

                    //Merge drawings
                    Content5 = "HỢP NHẤT BẢN VẼ";
                    Content6 = "Bản vẽ có vấn đề! Bỏ qua!";
                    break;

                default:
                    //Layout - SetCommand
                    Content1 = "PICK A START POINT\nPress ESC = (0, 0, 0)";
                    Content2 = "Reload layout";

                    //Regen - Application-related document and command content
                    Content3 = "REGENERATING LAYOUT";
                    Content4 = "AUDITING PROJECT!";

                    //Merge drawings
                    Content5 = "MERGE DRAWINGS";
                    Content6 = "There's a problem with the drawing! Skip!";
                    break;
            }
        }
    }
}
