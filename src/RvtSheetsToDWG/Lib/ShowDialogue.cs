/*
 * Shows a command-link task dialog that offers four ways to import layouts, and records the
 * clicked button's ID in the static NumberCommand. All the work happens in the constructor, so
 * building a ShowDialogue shows the dialog, parented to the main application window. Ticking the
 * verification box sets QuateVik.GetWebContent.DoNotShowAgain to true.
 */
using Autodesk.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using RvtSheetsToDWG.Language;

namespace RvtSheetsToDWG.Lib
{
    public class ShowDialogue
    {
        /// <summary>
        /// Static, so the choice outlives the dialog object and a later dialog starts from the
        /// previous answer. Its initial value of 3 matches the Cancel button's ID.
        /// </summary>
        static int NumberCommand = 3;
        public ShowDialogue(string mainContent = "Please select one of the options:", string verificationText = "")
        {
            // With dialog cancellation turned off, Esc and the close box cannot dismiss the
            // dialog, so the user must choose one of the four buttons.
            TaskDialog taskDialog = new TaskDialog()
            {
                WindowTitle = "LanvoRo Welcome!",
                MainInstruction = mainContent,
                UseCommandLinks = true,
                AllowDialogCancellation = false,
                VerificationText = verificationText
            };
            taskDialog.Buttons.Add(new TaskDialogButton(0, "Only import the first layout!"));
            taskDialog.Buttons.Add(new TaskDialogButton(1, "Import all layouts"));
            taskDialog.Buttons.Add(new TaskDialogButton(2, "Do not import any layouts, only import model space"));
            taskDialog.Buttons.Add(new TaskDialogButton(3, "Cancel"));

            // Specify a callback method
            taskDialog.Callback = (ActiveTaskDialog atd, TaskDialogCallbackArgs e, object sender)
                    => {
                        if (e.Notification == TaskDialogNotification.ButtonClicked)
                        {
                            // Button IDs 0 to 3 map one-to-one onto NumberCommand; any other ID
                            // leaves it unchanged.
                            switch (e.ButtonId)
                            {
                                case 0:
                                    NumberCommand = 0;
                                    break;
                                case 1:
                                    NumberCommand = 1;
                                    break;
                                case 2:
                                    NumberCommand = 2;
                                    break;
                                case 3:
                                    NumberCommand = 3;
                                    break;
                            }
                        }
                        if (e.Notification == TaskDialogNotification.VerificationClicked)
                            QuateVik.GetWebContent.DoNotShowAgain = true;
                        return false;
                    };

            // Show the dialog
            taskDialog.Show(Application.MainWindow.Handle);
        }
    }
}
