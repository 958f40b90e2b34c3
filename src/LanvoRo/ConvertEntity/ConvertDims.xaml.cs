/*
 * Lists the active drawing's dimension styles, lets the user tick source styles and pick one
 * target, and moves every dimension that uses a ticked style onto the target style. The
 * constructor fills the style lists first and then loads the XAML, binding it to this window.
 * DimExtensions and TargetDimIndex are static, so all handlers and every open instance share them.
 * A conversion locks the document, scans every block table record in one transaction, commits the
 * new style ids and then closes the window.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using MahApps.Metro.Controls;
using LanvoRo.Lib;
using LanvoRo.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.Windows;
using Autodesk.AutoCAD.Geometry;
using LanvoRo.Auth;
using LanvoRo.Language;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using RvtSheetsToDWG.ConvertEntity;

namespace LanvoRo.ConvertEntity;

public partial class ConvertDims : MetroWindow
{
    /// <summary>
    /// Only used to find the resources folder that holds the window icon.
    /// </summary>
    private readonly MNConstraint mlaConstraint = new();

    public ConvertDims()
    {
        // Build the dimension styles list
        // The lists are filled before the bindings read them.
        BuildDimList();
        InitializeComponent();
        MaterialDesignThemes.Wpf.ShadowAssist.SetShadowDepth(this,
            MaterialDesignThemes.Wpf.ShadowDepth.Depth0);
        // Bindings in the XAML resolve against this window, so they reach DimExtensions,
        // DimStyleList and TargetDimIndex through it.
        DataContext = this;

        Icon = new System.Windows.Media.Imaging.BitmapImage(
            new Uri(Path.Combine(mlaConstraint.ResourcesFolder, "About.ico")));
        MainWindow.Title = "CONVERT DIMENSION STYLE - VER: " + InitializeUtils.AssemVersion;
    }

    /// <summary>
    /// Static and replaced on every BuildDimList call, so the handlers read the list built by the
    /// most recently constructed window.
    /// </summary>
    public static ObservableCollection<DimExtension> DimExtensions { get; set; } = new();
    public List<string> DimStyleList { get; set; }

    /// <summary>
    /// Index into both DimExtensions and DimStyleList; the two lists are built in the same order,
    /// so one index points at the same style in each.
    /// </summary>
    public static int TargetDimIndex { get; set; }

    private void BuildDimList()
    {
        // Starts from an empty collection so opening the window again does not add the styles a
        // second time.
        DimExtensions = new ObservableCollection<DimExtension>();
        var db = Application.DocumentManager.MdiActiveDocument.Database;
        using (Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                using (var dimStyleTable = db.DimStyleTableId.OpenAs<DimStyleTable>(true, true, true))
                {
                    foreach (ObjectId objId in dimStyleTable)
                    {
                        var dimStyleRecord = objId.GetObjectAs<DimStyleTableRecord>(true, false, true);
                        DimExtensions.Add(new DimExtension(dimStyleRecord));
                    }
                }

                tr.Commit();
            }
        }

        // Sorting happens after the read so the transaction only collects records;
        // SemiNumericComparer orders the names, and DimStyleList is built from this sorted list so
        // both orders match.
        DimExtensions = new ObservableCollection<DimExtension>(DimExtensions.OrderBy(
            ext => ext.FullName,
            new SemiNumericComparer()));

        DimStyleList = DimExtensions.Select(ext => ext.FullName).ToList();
        // Finds the index of the first name, so the target defaults to the first sorted style
        // (index 0); with no styles it is -1.
        TargetDimIndex =
            DimStyleList.FindIndex(ext => ext == DimStyleList.FirstOrDefault());
    }

    /// <summary>
    /// This reads TargetDimIndex rather than the event arguments, so it relies on the combo box
    /// index matching the order of DimExtensions. The style record was closed with BuildDimList's
    /// transaction, so it is opened again by its id to be read.
    /// </summary>
    private void TargetView_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Get the information of selected DimensionStyle
        using var dimStyle = DimExtensions[TargetDimIndex].DimStyleId.OpenAs<DimStyleTableRecord>();
        DimProperties.Text = $"Scale: {dimStyle.Dimscale}";
    }

    /// <summary>
    /// Matches dimensions by style id against the ticked styles; with nothing ticked the id list is
    /// empty and the result is empty.
    /// </summary>
    private static List<Dimension> GetSelectedEntities(Database database)
    {
        List<Dimension> entities = new();
        var dimStylesSel = DimExtensions.Where(ext => ext.IsSelected).ToList();
        var dimStylesSelIds = dimStylesSel.Select(ext => ext.DimStyleId).ToList();
        using (var acBlkTbl = database.BlockTableId.GetObjectAs<BlockTable>(false, false, true))
        {
            // Visits every block table record, so dimensions inside block definitions are
            // collected as well as those in layouts.
            foreach (var btrId in acBlkTbl)
            {
                var btr = btrId.GetObjectAs<BlockTableRecord>(false, false, true);
                var ents = GetEntities(btr);

                foreach (var ent in ents)
                {
                    // Non-dimension entities are skipped before the style test, because only
                    // Dimension exposes DimensionStyle.
                    if (ent is not Dimension dim) continue;
                    if (dimStylesSelIds.Contains(dim.DimensionStyle)) entities.Add(dim);
                }
            }
        }

        return entities;
    }

    private void ConvertDimsBtn(object sender, RoutedEventArgs e)
    {
        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        // The target's Id is read from the record captured in BuildDimList, not reopened, because
        // only the id is needed.
        var dimStyleTableRecord = DimExtensions[TargetDimIndex].DimStyle;

        using (doc.LockDocument())
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Entities are gathered inside the transaction so the style changes below are
                // saved by its Commit.
                var entList = GetSelectedEntities(db);
                foreach (var entity in entList)
                {
                    // Dimensions that already use the target style receive the same id again,
                    // which leaves them unchanged.
                    entity.DimensionStyle = dimStyleTableRecord.Id;
                }

                tr.Commit();
            }
        }

        this.Close();
    }

    /// <summary>
    /// Yields lazily, so entities are opened only while the caller iterates; ids that give back
    /// null are skipped.
    /// </summary>
    private static IEnumerable<Entity> GetEntities(BlockTableRecord btr)
    {
        foreach (var objId in btr)
        {
            var ent = objId.TryGetObjectAs<Entity>(true, true);
            if (null != ent)
                yield return ent;
        }
    }

    /// <summary>
    /// Sets the flag on every style in the shared list; ConvertDimsBtn reads the same flags when
    /// choosing which dimensions to convert.
    /// </summary>
    private void SelectAll_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var ext in DimExtensions)
        {
            ext.IsSelected = true;
        }
    }

    private void SelectNone_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var ext in DimExtensions)
        {
            ext.IsSelected = false;
        }
    }

    /// <summary>
    /// Clears only the grid's row selection; the IsSelected ticks on the styles stay as they were.
    /// </summary>
    private void Click_Click(object sender, RoutedEventArgs e)
    {
        FilterViewDt.UnselectAll();
    }

    private void Cancel_btn(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
