/*
 * MsZoomLayouts makes each paper layout of the active drawing current in turn and runs ZOOM All on
 * it through Editor.CommandAsync. The work runs under a document lock and one transaction that
 * stay open across every awaited zoom. AutoCAD runtime errors are written to the command line.
 */
using System.Windows;
using LanvoRo.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices.Core;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace LanvoRo.Commands;

public class ZoomLayouts : ICadCommand
{
    

    public async void ZoomLayoutsCmd()
    {
        var doc = ApplicationServices.Application.DocumentManager.MdiActiveDocument;
        var database = doc.Database;
        var ed = doc.Editor;

        try
        {
            using (ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (var transaction = doc.TransactionManager.StartTransaction())
                {
                    var dbDictionary =
                        transaction.GetObject(database.LayoutDictionaryId, OpenMode.ForWrite) as DBDictionary;

                    foreach (DBDictionaryEntry dbDictionaryEntry in dbDictionary)
                    {
                        var dbObject = transaction.GetObject(
                            dbDictionaryEntry.Value,
                            OpenMode.ForWrite);

                        // Entries that are not layouts are skipped, and so is the model tab, so
                        // only paper layouts are zoomed.
                        if (dbObject is not Layout layout) continue;
                        
                        if (layout.ModelType) continue;
                        
                        LayoutManager.Current.CurrentLayout = layout.LayoutName;
                        // The loop awaits each ZOOM, so the next layout becomes current only after
                        // the previous zoom finishes.
                        await ed.CommandAsync("_.ZOOM", "_all");
                    }

                    transaction.Commit();
                }
            }
        }
        catch (Exception ex)
        {
            ed.WriteMessage(ex.ToString());
        }
    }

    [CommandMethod("MsZoomLayouts")]
    public override void Execute()
    {
        var loading = new LoadingWpf { GuideText = { Text = "ZOOM!..." } };
        ApplicationServices.Application.ShowModelessWindow(ApplicationServices.Application.MainWindow.Handle, loading);
        // ZoomLayoutsCmd is async void, so this call returns at its first await, and the loading
        // window can close before the layouts are zoomed.
        ZoomLayoutsCmd();
        loading.Close();

    }
}
