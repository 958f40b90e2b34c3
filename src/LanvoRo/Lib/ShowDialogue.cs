/*
 * Shows a task dialog over the AutoCAD main window that asks how layouts should be imported and
 * records the answer. The constructor builds the dialog with four command-link buttons whose ids 0
 * to 3 stand for the options. Its callback copies the clicked id into the static NumberCommand and
 * sets GetWebContent.DoNotShowAgain when the verification checkbox is clicked. Because
 * NumberCommand is static, the last choice outlives the dialog instance.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Windows;

namespace LanvoRo.Lib
{
    public class ShowDialogue
    {
        /// <summary>
        /// Starts at 3, the Cancel id, so if no click has been recorded the value reads as Cancel.
        /// </summary>
        private static int NumberCommand = 3;
        public ShowDialogue(string mainContent = "Please select one of the options:", string verificationText = "")
        {
            TaskDialog taskDialog = new TaskDialog
            {
                WindowTitle = "LanvoRo Welcome!",
                MainInstruction = mainContent,
                VerificationText = verificationText,
                UseCommandLinks = true,
                AllowDialogCancellation = false
            };
            taskDialog.Buttons.Add(new TaskDialogButton(0, "Only import the first layout!"));
            taskDialog.Buttons.Add(new TaskDialogButton(1, "Import all layouts"));
            taskDialog.Buttons.Add(new TaskDialogButton(2, "Do not import any layouts, only import model space"));
            taskDialog.Buttons.Add(new TaskDialogButton(3, "Cancel"));

            // Only ids 0 to 3 are handled, so any other id leaves the previous value unchanged.
            taskDialog.Callback = delegate (ActiveTaskDialog atd, TaskDialogCallbackArgs e, object sender)
            {
                if (e.Notification == TaskDialogNotification.ButtonClicked)
                {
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
                else if (e.Notification == TaskDialogNotification.VerificationClicked)
                {
                    // Every click on the checkbox, whether it checks or unchecks it, sets the flag
                    // to true; nothing here sets it back.
                    LanvoRo.Auth.GetWebContent.DoNotShowAgain = true;
                }
                return false;
            };

            // Passing Application.MainWindow.Handle makes AutoCAD's main window the owner of the
            // dialog.
            taskDialog.Show(Application.MainWindow.Handle);

        }
    }
}
