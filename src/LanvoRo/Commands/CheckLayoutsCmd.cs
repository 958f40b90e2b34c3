/*
 * Reports on and adjusts the views of paper-space layouts in the active drawing. The
 * MsCheckLayouts command shows a loading window and records its name in GetWebContent.CommandName.
 * It then walks the layout dictionary and shows one message box per viewport with its view height,
 * height and custom scale, so the window closes only after the last box is dismissed.
 * CheckLayouts, which Execute does not call, makes each paper layout current and zooms it with the
 * ZoomExtents extension. ZoomExtents picks paper or model extents from the cvport system variable
 * and passes them to Zoom, which resizes and recentres the current view.
 */
using LanvoRo.Auth;
using LanvoRo.Lib;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = Autodesk.AutoCAD.Runtime.Exception;
using LanvoRo.Windows;
using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;

namespace LanvoRo.Commands;

public class CheckLayoutsCmd : ICadCommand
{
    [CommandMethod("MsCheckLayouts")]
    public override void Execute()
    {
        var loading = new LoadingWpf { GuideText = { Text = "Checking Layouts" } };
        Application.ShowModelessWindow(Application.MainWindow.Handle, loading);

        GetWebContent.CommandName = "MsCheckLayouts";

        CountLayout();
        
        loading.Close();
    }

    private void CountLayout()
    {
        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        var ed = doc.Editor;

        // Only Autodesk.AutoCAD.Runtime.Exception is caught, because of the alias at the top; any
        // other exception type leaves the method.
        try
        {
            using (var trans = doc.TransactionManager.StartTransaction())
            {
                var layoutDict = trans.GetObject(db.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry entry in layoutDict)
                {
                    var layoutId = entry.Value;
                    var dbObject = trans.GetObject(layoutId, OpenMode.ForWrite);
                    // Entries that are not Layout objects are skipped, and so is the model tab, so
                    // only paper layouts are reported.
                    if (dbObject is not Layout layout) continue;
                    if (layout.ModelType) continue; 

                    var viewPortList = layout.GetViewports();
                    foreach (ObjectId vpId in viewPortList)
                    {
                        // Each viewport waits on a modal message box before the next one is read.
                        if (trans.GetObject(vpId, OpenMode.ForRead) is not Viewport vp) continue;
                        MessageBox.Show(layout.LayoutName + "\nVH: " + vp.ViewHeight + 
                            "\nH: " + vp.Height + "\nScale: " + vp.CustomScale);

                    }
                }
                trans.Commit();
            }
        }
        
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    public void CheckLayouts()
    {
        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        var ed = doc.Editor;
        try
        {
            using (var trans = doc.TransactionManager.StartTransaction())
            {
                var layoutDict = trans.GetObject(db.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry entry in layoutDict)
                {
                    var layoutId = entry.Value;
                    var dbObject = trans.GetObject(layoutId, OpenMode.ForWrite);
                    if (dbObject is not Layout layout) continue;
                    if (layout.ModelType) continue;

                    // The layout is made current first, because ZoomExtents works on whichever
                    // view is current when it runs.
                    LayoutManager.Current.CurrentLayout = layout.LayoutName;
                    ed.ZoomExtents();
                }
                trans.Commit();
            }
        }
        
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }
}

public static class ExtensionMethods
{
    
    
    /// <summary>
    /// The extents are moved into the view's display coordinates by inverting the matrix built from
    /// the view's twist, target and direction. The width and height of the moved box become the
    /// view size, and its midpoint becomes the centre. For a plan view with no twist and the target
    /// at the origin, extents (0,0,0)-(100,50,0) give width 100, height 50 and centre (50,25).
    /// Extents3d is a struct, so the caller's extents are not changed.
    /// </summary>
    public static void Zoom(this Editor ed, Extents3d ext)
    {
        if (ed == null) throw new ArgumentNullException("ed");

        using (var view = ed.GetCurrentView())
        {
            var wcsToDcs = Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target)
                           * Matrix3d.Displacement(view.Target - Point3d.Origin)
                           * Matrix3d.PlaneToWorld(view.ViewDirection);
            var dcsToWcs = wcsToDcs.Inverse();

            ext.TransformBy(dcsToWcs);

            view.Width = ext.MaxPoint.X - ext.MinPoint.X;
            view.Height = ext.MaxPoint.Y - ext.MinPoint.Y;
            view.CenterPoint = new Point2d(
                (ext.MaxPoint.X + ext.MinPoint.X) / 2.0,
                (ext.MaxPoint.Y + ext.MinPoint.Y) / 2.0);

            // The edited view has no effect until it is written back with SetCurrentView.
            ed.SetCurrentView(view);
        }
    }
    
    public static void ZoomExtents(this Editor ed)
    {
        if (ed == null)
            throw new ArgumentNullException("ed");

        var db = ed.Document.Database;

        // A cvport value of 1 means paper space is active, so the paper extents and limits are
        // used; otherwise the model ones are.
        if ((short)Application.GetSystemVariable("cvport") == 1)
        {
            // When the stored minimum X is not below the maximum, the extents hold no usable box,
            // so the limits are used instead with Z set to 0.
            if (db.Pextmin.X < db.Pextmax.X)
                Zoom(ed, new Extents3d(db.Pextmin, db.Pextmax));
            else
                Zoom(ed, new Extents3d(
                    new Point3d(db.Plimmin.X, db.Plimmin.Y, 0),
                    new Point3d(db.Plimmax.X, db.Plimmax.Y, 0)));
        }
        else
        {
            if (db.Extmin.X < db.Extmax.X)
                Zoom(ed, new Extents3d(db.Extmin, db.Extmax));
            else
                Zoom(ed, new Extents3d(
                    new Point3d(db.Limmin.X, db.Limmin.Y, 0),
                    new Point3d(db.Limmax.X, db.Limmax.Y, 0)));
        }
    }
}
