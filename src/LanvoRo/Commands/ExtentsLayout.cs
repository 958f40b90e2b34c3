/*
 * MsExtentsLayout runs the licence check behind a loading window and, on success, sets every paper
 * layout of the active drawing to plot its extents, centred and scaled to fit. The changes are
 * made under a document lock in one transaction, and then the drawing is regenerated. Any AutoCAD
 * runtime error is written to the command line instead of being rethrown.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices.Core;
using Exception = Autodesk.AutoCAD.Runtime.Exception;
using LanvoRo.Windows;

namespace LanvoRo.Commands;

using LanvoRo.Lib;
using LanvoRo.Auth;

public class ExtentsLayout : ICadCommand
{
    /// <summary>
    /// Applies the settings to every paper layout; Execute calls it after the licence check.
    /// </summary>
    public void SetExtentsLayouts()
    {
        var doc = ApplicationServices.Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        var ed = doc.Editor;

        try
        {
            // The lock is held only for the transaction; Regen runs after both are released and
            // the changes are committed.
            using (ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (var trans = doc.TransactionManager.StartTransaction())
                {
                    
                    var layoutDict = trans
                        .GetObject(db.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;
        
                    foreach (DBDictionaryEntry entry in layoutDict)
                    {
                        // The using block disposes each layout at the end of its pass, including
                        // when the model tab is skipped.
                        using (var layout = entry.Value.OpenAs<Layout>(true, false))
                        {
                            if (layout.ModelType) continue;
                            var plotSettingsVal = PlotSettingsValidator.Current;
                            
                            // Extents, centring and scale-to-fit together make each sheet plot the
                            // whole drawn area, centred, at whatever scale fills the paper.
                            plotSettingsVal.SetPlotType(layout, PlotType.Extents);
                            plotSettingsVal.SetPlotCentered(layout, true);
                            plotSettingsVal.SetStdScaleType(layout, StdScaleType.ScaleToFit);
                            
                            plotSettingsVal.RefreshLists(layout);
                            
                        }
                    }

                    trans.Commit();
                }
            }

            ed.Regen();
        }
        catch (Exception ex)
        {
            ed.WriteMessage(ex.ToString());
        }
    }

    [CommandMethod("MsExtentsLayout")]
    public override void Execute()
    {
        
        var loading = new LoadingWpf()
        {
            GuideText = { Text = "Repairing Layout Plot" }
        };
        ApplicationServices.Application.ShowModelessWindow(ApplicationServices.Application.MainWindow.Handle, loading);
        
        var utils = new InitializeUtils();
        var validate = utils.Authentication();
        if (!validate)
        {
            loading.Close();
            return;
        }
        loading.Close();
        
        SetExtentsLayouts();
    }
}
