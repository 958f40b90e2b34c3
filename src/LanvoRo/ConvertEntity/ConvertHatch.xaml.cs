using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows.Data;
using MaterialDesignThemes.Wpf;
using System.IO;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Auth;
using LanvoRo.Lib;
using LanvoRo.Resources;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;
using InvalidOperationException = System.InvalidOperationException;
using RvtSheetsToDWG.ConvertEntity;

namespace LanvoRo.ConvertEntity;

/// <summary>
/// Interaction logic for ConvertHatch.xaml
/// </summary>
public partial class ConvertHatch
{
    /// <summary>
    /// Static so the XAML binding path (local:ConvertHatch.HatchExtensions) can reach it; the list
    /// is shared by every open instance and refilled by each constructor.
    /// </summary>
    public static ObservableCollection<HatchExtension> HatchExtensions { get; set; } = new ObservableCollection<HatchExtension>();
    private readonly MNConstraint mlaConstraint = new MNConstraint();

    public List<string> HatchList { get; set; } = new List<string>();

    public ConvertHatch()
    {
        // The lists are filled before the bindings read them.
        BuildHatchList();
        InitializeComponent();
        ShadowAssist.SetShadowDepth(this, ShadowDepth.Depth0);
        DataContext = this;
        
        Icon = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, @"About.ico")));
        MainWindow.Title = $"CONVERT HATCH - VER: {InitializeUtils.AssemVersion}";
    }

    public static int TargetHatchIndex { get; set; }
    public static double PatternScale { get; set; }

    private void BuildHatchList()
    {
        HatchExtensions.Clear();
        var doc = Application.DocumentManager.MdiActiveDocument;
        
        using (var transaction = doc.Database.TransactionManager.StartTransaction())
        {
            // Get all hatches in the drawing
            var allHatches = GetAllHatches(doc, transaction);
                
            foreach (var hatch in allHatches)
            {
                // Create a new HatchExtension object and add it to the ObservableCollection
                HatchExtensions.Add(new HatchExtension(hatch));
            }

            // Replaces the collection object after the loop, so only one row per pattern name
            // remains, sorted semi-numerically.
            HatchExtensions = new ObservableCollection<HatchExtension>(HatchExtensions
                .DistinctBy(x => x.FullName)
                .OrderBy(x => x.FullName, new SemiNumericComparer()).ToList());

            // The scale offered is the first hatch row's, read while its transaction is open.
            if (HatchExtensions.Count > 0)
            {
                PatternScale = HatchExtensions[0].HatchObj.PatternScale;
            }

            transaction.Commit();
        }
        
        foreach (var pattern in HatchPatterns.Instance.AllPatterns)
        {
            HatchList.Add(pattern.ToString());
        }
        
        HatchList = HatchList.OrderBy(s => s, new SemiNumericComparer()).ToList();
        
        // Finds the index of the first entry, so this is 0 when the list has items and -1 when it
        // is empty.
        TargetHatchIndex = HatchList.FindIndex(ext => ext == HatchList.FirstOrDefault());
    }

    private void TargetView_OnSelectionChanged(object sender, SelectionChangedEventArgs e) { }
    
    private static IEnumerable<Hatch> GetSelectedEntities(IEnumerable<Hatch> allHatches)
    {
        var selectedExtensions = HatchExtensions.Where(ext => ext.IsSelected).ToList();
        var selectedPatternNames = selectedExtensions.Select(ext => ext.FullName).ToList();
        
        // Filter the allHatches enumerable based on patternNames
        foreach (var hatch in allHatches)
        {
            // Matches on pattern name, so ticking one row converts every hatch with that pattern,
            // including the duplicates collapsed by DistinctBy.
            if (selectedPatternNames.Contains(hatch.PatternName))
            {
                yield return hatch; // Yield matching hatches
            }
        }
    }
    
    /// <summary>
    /// Lazy iterator. Nothing is selected or opened until the caller enumerates it, and the
    /// document lock is held only while enumeration is in progress.
    /// </summary>
    private IEnumerable<Hatch> GetAllHatches(Document doc, Transaction transaction)
    {
        // Create a filter to get all hatch entities
        var filter = new SelectionFilter(new[]
        {
            new TypedValue((int)DxfCode.Start, "HATCH") // Filter for hatch entities
        });

        var psr = doc.Editor.SelectAll(filter);
        // Returns an empty sequence if the drawing has no hatches or the prompt does not succeed.
        if (psr.Status != PromptStatus.OK || psr.Value == null) yield break;

        // Lock the document before making changes
        using (doc.LockDocument())
        {
            foreach (SelectedObject selectedObject in psr.Value)
            {
                // Open the hatch object for modification, also on a locked layer
                var hatch = (Hatch)transaction.GetObject(selectedObject.ObjectId, OpenMode.ForWrite, false, true);
                    
                yield return hatch;
            }
        }
    }
    
    // Event handler for the "Convert Hatch" button click
    private void ConvertHatchBtn(object sender, RoutedEventArgs e)
    {
        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        
        // Throws if TargetHatchIndex is -1 or out of range for HatchList.
        var targetPatternAsString =HatchList[TargetHatchIndex];

        // Lock the document before making changes
        using (var documentLock = doc.LockDocument()) // Lock the document for modifications
        {
            using var transaction = db.TransactionManager.StartTransaction();
            
            // Get all hatches in the drawing
            var allHatches = GetAllHatches(doc, transaction);
            // Also lazy. The hatches are fetched and filtered only as the loop below consumes
            // them, inside the transaction.
            var selectedHatches = GetSelectedEntities(allHatches);
            
            foreach (var hatch in selectedHatches)
            {
                // Change the hatch pattern scale
                hatch.PatternScale = PatternScale;
                // Keeps each hatch's existing pattern type and only replaces its pattern name.
                hatch.SetHatchPattern(hatch.PatternType, targetPatternAsString);
            }

            // Without this commit, disposing the transaction would roll back every scale and
            // pattern change.
            transaction.Commit();
        }

        Close();
    }
    
    private void SelectAll_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var hatchInfo in HatchExtensions)
        {
            hatchInfo.IsSelected = true;
        }
    }

    private void SelectNone_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var hatchInfo in HatchExtensions)
        {
            hatchInfo.IsSelected = false;
        }
    }

    /// <summary>
    /// Clears the grid's row highlight when a checkbox is clicked; the ticked state lives in
    /// IsSelected, not in row selection.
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
