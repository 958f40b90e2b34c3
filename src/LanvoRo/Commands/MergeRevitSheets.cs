/*
 * MsMergeMla runs the licence check behind a loading window. It then calls
 * GetWebContent.GetCountQuatevik, runs Command.SheetsMergingCommand and ends with
 * UtilitiesPaidApp.FinishApp, in that order.
 */
using LanvoRo.Auth;
using LanvoRo.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace LanvoRo.Commands;

public class MergeRevitSheets : ICadCommand
{
    [CommandMethod("MsMergeMla")]
    public override void Execute()
    {
        var loading = new LoadingWpf();
        Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
        
        var utils = new InitializeUtils();
        var validate = utils.Authentication();
        if (!validate)
        {
            loading.Close();
            return;
        }
        loading.Close();

        var command = new Command();
        GetWebContent.GetCountQuatevik();
        command.SheetsMergingCommand();
        UtilitiesPaidApp.FinishApp();
    }
}
