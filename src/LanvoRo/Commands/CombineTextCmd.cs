/*
 * MsCombineText shows a loading window, runs the licence check from InitializeUtils.Authentication
 * and closes the window whatever the result. Only on success does it record its command name and
 * call GetAllMText.RemoveMtextBackgroundLayout.
 */
using LanvoRo.Auth;
using RvtSheetsToDWG.OtherTools;
using LanvoRo.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace LanvoRo.Commands;

public class CombineTextCmd : ICadCommand
{
    [CommandMethod("MsCombineText")]
    public override void Execute()
    {
        var loading = new LoadingWpf { GuideText = { Text = "Repairing MText" } };
        Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
        
        var utils = new InitializeUtils();
        var validate = utils.Authentication();
        if (!validate)
        {
            loading.Close();
            return;
        }

        loading.Close();
        
        
        GetWebContent.CommandName = "CombineText";

        GetAllMText.RemoveMtextBackgroundLayout();
    }
}
