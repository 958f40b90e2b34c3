/*
 * MsConvertEntities runs the licence check behind a loading window, records its command name and
 * asks the user to pick visible objects. It passes the selection to a modeless ConvertEntitiesWd,
 * so the command returns while that window stays open.
 */
using LanvoRo.Auth;
using LanvoRo.ConvertEntity;
using ConvertEntitiesWd = RvtSheetsToDWG.ConvertEntity.ConvertEntitiesWd;
using LanvoRo.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace LanvoRo.Commands;

public class ConvertEntityCmd : ICadCommand
{
    [CommandMethod("MsConvertEntities")]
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

        GetWebContent.CommandName = "ConvertEntities";
        var doc = Application.DocumentManager.MdiActiveDocument;
        
        // DXF group 60 with value 0 limits the pick to visible entities.
        var filter = new SelectionFilter(
            new[]
            {
                new TypedValue((int)DxfCode.Visibility, 0)
            }
        );
        
        var selOpts = new PromptSelectionOptions
        {
            MessageForAdding = "Pick objects!"
        };
        
        var beforeSelection = doc.Editor.GetSelection(selOpts, filter);

        // A cancelled or failed pick ends the command without opening the window.
        if (beforeSelection.Status != PromptStatus.OK)
        {
            return;
        }
        
        var newWindow = new ConvertEntitiesWd(beforeSelection);
        Application.ShowModelessWindow(Application.MainWindow.Handle, newWindow);
    }
}
