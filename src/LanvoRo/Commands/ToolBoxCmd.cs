/*
 * MsToolBox runs the licence check behind a loading window and, on success, records its command
 * name and opens MsToolBox modelessly.
 */
using LanvoRo.Auth;
using LanvoRo.SettingWindow;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace LanvoRo.Commands;

public class ToolBoxCmd : ICadCommand
{
    [CommandMethod("MsToolBox")]
    public override void Execute()
    {
        var loading = new Windows.LoadingWpf();
        Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
        
        var utils = new InitializeUtils();
        var validate = utils.Authentication();
        if (!validate)
        {
            loading.Close();
            return;
        }
        loading.Close();
        
        GetWebContent.CommandName = "ToolBox";
        // validate is always true here, since a failed check has already returned.
        Application.ShowModelessWindow(Application.MainWindow.Handle, new MsToolBox(validate));
    }
}
