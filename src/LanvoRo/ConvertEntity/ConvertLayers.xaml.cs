/*
 * Lists the active drawing's layers for selection and moves every entity on the selected layers to
 * one target layer. The constructor fills the static LayerExtensions and TargetLayerIndex before
 * the XAML bindings read them. The selection-changed handler and the convert button both index
 * LayerExtensions with TargetLayerIndex, so the list and the index must stay in step. Converting
 * gathers matching entities from every block table record, reassigns their layer inside one locked
 * transaction, and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using MaterialDesignThemes.Wpf;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using LanvoRo.Auth;
using LanvoRo.Lib;
using LanvoRo.Resources;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;
using InvalidOperationException = System.InvalidOperationException;
using LayerTable = Autodesk.AutoCAD.DatabaseServices.LayerTable;
using LayerTableRecord = Autodesk.AutoCAD.DatabaseServices.LayerTableRecord;
using Layout = Autodesk.AutoCAD.DatabaseServices.Layout;
using SymbolTableRecord = Autodesk.AutoCAD.DatabaseServices.SymbolTableRecord;
using TextStyleTable = Autodesk.AutoCAD.DatabaseServices.TextStyleTable;
using RvtSheetsToDWG.ConvertEntity;

namespace LanvoRo.ConvertEntity;

/// <summary>
/// Interaction logic for ConvertLayers.xaml
/// </summary>
public partial class ConvertLayers 
{
    /// <summary>
    /// Static, so every window instance shares one collection; a newer window's BuildLayerList
    /// replaces it.
    /// </summary>
    public static ObservableCollection<LayerExtension> LayerExtensions { get; set; } = new ObservableCollection<LayerExtension>();
    /// <summary>
    /// Holds the same names in the same order as LayerExtensions, so one index selects the same
    /// layer in both lists.
    /// </summary>
    public List<string> LayerNameList { get; set; }
    
    private readonly MNConstraint mlaConstraint = new MNConstraint();

    public ConvertLayers()
    {
        // The lists are filled before the bindings read them.
        BuildLayerList();
        InitializeComponent();
        ShadowAssist.SetShadowDepth(this, ShadowDepth.Depth0);
        DataContext = this;
        
        Icon = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, @"About.ico")));
        MainWindow.Title = $"CONVERT LAYER - VER: {InitializeUtils.AssemVersion}";
    }
    
    /// <summary>
    /// The index into both LayerNameList and LayerExtensions. It stays shared across windows, like
    /// LayerExtensions.
    /// </summary>
    public static int TargetLayerIndex { get; set; }

    private void BuildLayerList()
    {
        // A new collection is assigned here, and again after sorting.
        LayerExtensions = new ObservableCollection<LayerExtension>();
        var db = Application.DocumentManager.MdiActiveDocument.Database;
        
        using (Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            // This transaction is committed only after the loop, while the document lock is still
            // held.
            using var tr = db.TransactionManager.StartTransaction();
        
            using var layerTable = db.LayerTableId.OpenAs<LayerTable>(true, true, true);
            foreach (var id in layerTable)
            {
                var layer = id.GetObjectAs<LayerTableRecord>(true, false, true);
                LayerExtensions.Add(new LayerExtension(layer));
            }
            
            tr.Commit();
        }
        
        // The sort runs after the lock is released and replaces the collection object, not its
        // contents.
        LayerExtensions = new ObservableCollection<LayerExtension>(LayerExtensions.OrderBy(ext => ext.FullName, new SemiNumericComparer()).ToList());
        LayerNameList = LayerExtensions.Select(ext => ext.FullName).ToList();
        // This yields 0 whenever the list has at least one name, since the first element always
        // matches itself, and -1 when the list is empty.
        TargetLayerIndex = LayerNameList.FindIndex(ext => ext == LayerNameList.FirstOrDefault());
    }

    private void TargetView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The index is applied to LayerExtensions, not LayerNameList; this works because both
        // share the order set in BuildLayerList.
        var selectedLayer = LayerExtensions[TargetLayerIndex];
        ColorBgr.Background = selectedLayer.ColorBrush;

        LayerProperties.Text = 
            $"- Is Frozen: {selectedLayer.IsFrozen}\n" +
            $"- Is Hidden: {selectedLayer.IsHidden}\n" +
            $"- Is Locked: {selectedLayer.IsLocked}\n" +
            $"- Line Weight: {(int)selectedLayer.LineWeight}";
    }

    private static List<Entity> GetSelectedEntities(Database database)
    {
        var selectedEntities = new List<Entity>();
        
        // These IsSelected flags are the ones set row by row, or set all at once by the select-all
        // and select-none handlers.
        var selectedExtensions = LayerExtensions.Where(ext => ext.IsSelected).ToList();
        var selectedLayerIds = selectedExtensions.Select(ext => ext.LayerId).ToList();

        using (var blockTable = database.BlockTableId.GetObjectAs<BlockTable>(false, false, true))
        {
            // This walks every block table record, so entities inside block definitions and on
            // every layout are included, not only model space.
            foreach (var id in blockTable)
            {
                var blockTableRecord = id.GetObjectAs<BlockTableRecord>(false, false, true);
                var entities = GetEntities(blockTableRecord);
                        
                // include blocks and layouts

                foreach (var entity in entities.Where(entity => selectedLayerIds.Contains(entity.LayerId)))
                {
                    // The matches are collected into a full list first, so the caller's loop
                    // changes layers only after the walk over the block table has finished.
                    selectedEntities.Add(entity);
                }
            }
        }

        return selectedEntities;
    }
    
    // Event handler for the "Convert Layers" button click
    private void ConvertLayersBtn(object sender, RoutedEventArgs e)
    {
        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        
        // The target layer comes from the dropdown index and is read before the document is
        // locked.
        var targetLayer = LayerExtensions[TargetLayerIndex].Layer;
        
        using (doc.LockDocument())
        {
            using var transaction = db.TransactionManager.StartTransaction();
            var selectedLayerEnts = GetSelectedEntities(db);
            
            foreach (var ent in selectedLayerEnts)
            {
                // The second argument, true, also moves the entity's subentities to the target
                // layer.
                ent.SetLayerId(targetLayer.Id, true);
            }
            
            transaction.Commit();
        }

        Close();
    }
    
    private static IEnumerable<Entity> GetEntities(BlockTableRecord btr)
    {
        foreach (var objectId in btr)
        {
            var ent = objectId.TryGetObjectAs<Entity>(true, true);
            // Objects that TryGetObjectAs returns as null are skipped, so the caller receives only
            // non-null entities.
            if(ent is null) continue;
            yield return ent;
        }
    }
    
    private void SelectAll_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var ext in LayerExtensions)
        {
            ext.IsSelected = true;
        }
    }

    private void SelectNone_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var ext in LayerExtensions)
        {
            ext.IsSelected = false;
        }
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
