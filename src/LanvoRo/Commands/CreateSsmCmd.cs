/*
 * MSCreateSSM runs the licence check behind a loading window, then records "SSM" as its command
 * name and constructs a SheetSetManager.
 */
using LanvoRo.Auth;
using RvtSheetsToDWG.OtherTools;
using LanvoRo.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace LanvoRo.Commands;

public class CreateSsmCmd : ICadCommand
{
    [CommandMethod("MSCreateSSM")]
    public override void Execute()
    {
        var loading = new LoadingWpf
        {
            GuideText = { Text = "Sheet Set Manager..." },
        };
        Application.ShowModelessWindow(Application.MainWindow.Handle, loading);

        var utils = new InitializeUtils();
        var validate = utils.Authentication();
        if (!validate)
        {
            loading.Close();
            return;
        }
        
        loading.Close();
        
        GetWebContent.CommandName = "SSM";
        // The object is built only for what its constructor does; no reference to it is kept.
        new SheetSetManager();
    }
}
