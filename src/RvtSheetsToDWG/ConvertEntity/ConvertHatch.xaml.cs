/*
 * Lists the distinct hatch patterns in use in the active drawing and repoints the checked ones to
 * a chosen pattern and scale. BuildHatchList runs before InitializeComponent and fills the static
 * HatchExtensions rows and the instance HatchList of target patterns. On convert, GetAllHatches
 * lazily opens every hatch for write, GetSelectedEntities keeps those whose pattern name matches a
 * checked row, and each kept hatch gets PatternScale and the pattern at TargetHatchIndex. The rows
 * and both targets are static, so all windows share them and each new window rebuilds them.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows.Data;
using MahApps.Metro.Controls;
using QuateVik;
using MNConstraint = LanvoRo.Resources.MNConstraint;
using RvtSheetsToDWG.Lib;
using static RvtSheetsToDWG.ConvertEntity.HatchExtension;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;

#endregion

namespace RvtSheetsToDWG.ConvertEntity;

public partial class ConvertHatch
{
    private readonly MNConstraint mlaConstraint = new();

    public List<string> HatchList { get; set; } = [];

    public ConvertHatch()
    {
        // The lists are filled before the bindings read them.
        BuildHatchList();
        InitializeComponent();
        MaterialDesignThemes.Wpf.ShadowAssist.SetShadowDepth(this, MaterialDesignThemes.Wpf.ShadowDepth.Depth0);
        DataContext = this;
        Icon = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, "About.ico")));
        MainWindow.Title = "CONVERT HATCH - VER: " + InitializeUtils.AssemVersion;
    }

    /// <summary>
    /// Each hatch adds a row, then rows are collapsed to one per FullName and sorted with
    /// SemiNumericComparer; for example, three hatches using two patterns leave two rows.
    /// GetAllHatches is lazy, so its foreach must run before the commit.
    /// </summary>
    private void BuildHatchList()
    {
        HatchExtensions.Clear();
        var doc = Application.DocumentManager.MdiActiveDocument;
        using (var transaction = doc.Database.TransactionManager.StartTransaction())
        {
            var hatches = GetAllHatches(doc, transaction);
            foreach (var hatch in hatches) HatchExtensions.Add(new HatchExtension(hatch));

            HatchExtensions = new ObservableCollection<HatchExtension>(HatchExtensions
                .DistinctBy(ext => ext.FullName)
                .OrderBy(ext => ext.FullName, new SemiNumericComparer())
                .ToList());

            // The scale offered is the first hatch row's, read while its transaction is open.
            if (HatchExtensions.Count > 0)
                PatternScale = HatchExtensions[0].HatchObj.PatternScale;

            transaction.Commit();
        }

        // Targets come from every entry in HatchPatterns.Instance.AllPatterns, not only the
        // patterns in use.
        foreach (var item in HatchPatterns.Instance.AllPatterns) HatchList.Add(item.ToString());

        HatchList = HatchList.OrderBy(s => s, new SemiNumericComparer()).ToList();
        // The predicate matches the first element, so the index is 0, or -1 when the list is
        // empty.
        TargetHatchIndex = HatchList.FindIndex(ext => ext == HatchList.FirstOrDefault());
    }

    private void TargetView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    /// <summary>
    /// Matches by name, not by object: checking one row selects every hatch whose PatternName
    /// equals that row's FullName. With no row checked, nothing is yielded.
    /// </summary>
    private static IEnumerable<Hatch> GetSelectedEntities(IEnumerable<Hatch> allHatches)
    {
        var extensions = HatchExtensions.Where(ext => ext.IsSelected).ToList();
        var patternNames = extensions.Select(ext => ext.FullName).ToList();
        foreach (var hatch in allHatches)
            if (patternNames.Contains(hatch.PatternName))
                yield return hatch;
    }


    private IEnumerable<Hatch> GetAllHatches(Document doc, Transaction transaction)
    {
        var filter = new SelectionFilter([
            new TypedValue((int)DxfCode.Start, "HATCH")
        ]);

        // Any status other than OK ends the sequence empty.
        var psr = doc.Editor.SelectAll(filter);
        if (psr.Status != PromptStatus.OK) yield break;
        using (doc.LockDocument())
        {
            foreach (SelectedObject selectedObject in psr.Value)
            {
                // Opened for write, also on a locked layer, so callers can change the pattern in
                // place within the caller's transaction.
                var hatch = (Hatch)transaction.GetObject(selectedObject.ObjectId, OpenMode.ForWrite, false, true);
                yield return hatch;
            }
        }
    }

    private void ConvertHatchBtn(object sender, RoutedEventArgs e)
    {
        var doc = Application.DocumentManager.MdiActiveDocument;
        var database = doc.Database;
        var hatchName = HatchList[TargetHatchIndex];

        using (doc.LockDocument())
        {
            using (var transaction = database.TransactionManager.StartTransaction())
            {
                var hatches = GetAllHatches(doc, transaction);
                var selectedEntities = GetSelectedEntities(hatches);
                foreach (var hatch in selectedEntities)
                {
                    // Scale is set before SetHatchPattern so the pattern is generated at the new
                    // scale; the hatch keeps its PatternType.
                    hatch.PatternScale = PatternScale;
                    hatch.SetHatchPattern(hatch.PatternType, hatchName);
                }

                transaction.Commit();
            }
        }

        Close();
    }

    /// <summary>
    /// TargetHatchIndex is reset by every BuildHatchList, but PatternScale only when at least one
    /// hatch row exists.
    /// </summary>
    public static int TargetHatchIndex { get; set; }
    public static double PatternScale { get; set; }
    public static ObservableCollection<HatchExtension> HatchExtensions { get; set; } = [];

    private void SelectAll_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var ext in HatchExtensions) ext.IsSelected = true;
    }

    private void SelectNone_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var ext in HatchExtensions) ext.IsSelected = false;
    }

    private void Click_Click(object sender, RoutedEventArgs e)
    {
        FilterViewDt.UnselectAll();
    }

    private void Cancel_btn(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
