/*
 * Lets the user move every entity on the ticked layers to one target layer in the active AutoCAD
 * drawing, following the same flow as the dimension window. The constructor fills LayerExtensions
 * from the layer table before the bindings load. A combo bound to TargetLayerIndex picks the
 * target and shows its colour and flags. The convert button collects entities from every block
 * table record whose layer is ticked and moves them in one locked transaction. The collection and
 * the index are static and shared by every open instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using MahApps.Metro.Controls;
using QuateVik;
using MNConstraint = LanvoRo.Resources.MNConstraint;
using RvtSheetsToDWG.Lib;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Matrix = System.Windows.Media.Matrix;
using static LanvoRo.Lib.ObjectIdExtensions;

namespace RvtSheetsToDWG.ConvertEntity
{
    public partial class ConvertLayers : MetroWindow
    {
        public List<string> LayerNameList {get; set;}
        /// <summary>
        /// Position in both LayerExtensions and LayerNameList, which share the sorted order built
        /// in BuildLayerList.
        /// </summary>
        public static int TargetLayerIndex {get; set;}
        public static ObservableCollection<LayerExtension> LayerExtensions { get; set; } = new ObservableCollection<LayerExtension>();
        /// <summary>
        /// Only its ResourcesFolder is read here, to locate the window icon.
        /// </summary>
        private readonly MNConstraint mlaConstraint = new MNConstraint();
        
        public ConvertLayers()
        {
            // The lists are filled before the bindings read them.
            BuildLayerList();
            InitializeComponent();
            MaterialDesignThemes.Wpf.ShadowAssist.SetShadowDepth(this, MaterialDesignThemes.Wpf.ShadowDepth.Depth0);
            
            DataContext = this;
            Icon = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, "About.ico")));
            MainWindow.Title = "CONVERT LAYER - VER: " + InitializeUtils.AssemVersion;
        }
        
        private void BuildLayerList()
        {
            // Starts with a fresh collection so a reopened window does not add to the layers
            // listed by an earlier one.
            LayerExtensions = new ObservableCollection<LayerExtension>();
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    using (var layerTable = db.LayerTableId.OpenAs<LayerTable>(true, true, true))
                    {
                        foreach (ObjectId id in layerTable)
                        {
                            var layer = id.GetObjectAs<LayerTableRecord>(true, false, true);
                            LayerExtensions.Add(new LayerExtension(layer));
                        }
                    }
                    tr.Commit();
                }
            }
            
            // Sorting builds a new collection rather than reordering in place, so the name list
            // and index below follow the sorted order.
            LayerExtensions = new ObservableCollection<LayerExtension>(LayerExtensions.OrderBy(ext => ext.FullName, new SemiNumericComparer()));
            LayerNameList = LayerExtensions.Select(ext => ext.FullName).ToList();
            // The first name always matches itself, so the index is 0 for any drawing with layers
            // and -1 when the list is empty.
            TargetLayerIndex = LayerNameList.FindIndex(ext => ext == LayerNameList.FirstOrDefault());
        }

        private void TargetView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The target comes from the static index the combo updates, not from the event
            // arguments.
            var layerExtension = LayerExtensions[TargetLayerIndex];
            ColorBgr.Background = layerExtension.ColorBrush;

            // The line weight is printed as the integer value of its enum rather than its name.
            LayerProperties.Text = $"- Is Frozen: {layerExtension.IsFrozen}\n" +
                                   $"- Is Hidden: {layerExtension.IsHidden}\n" +
                                   $"- Is Locked: {layerExtension.IsLocked}\n" +
                                   $"- Line Weight: {(int) layerExtension.LineWeight}";
        }
        
        /// <summary>
        /// Walks every block table record and keeps any entity, of any type, whose LayerId belongs
        /// to a ticked layer. It returns an empty list when nothing is ticked. It must run inside
        /// the caller's transaction, which ConvertLayersBtn commits after the changes.
        /// </summary>
        private static List<Entity> GetSelectedEntities(Database database)
        {
            var entities = new List<Entity>();
            var selectedExtensions = LayerExtensions.Where(ext => ext.IsSelected).ToList();
            var selectedIds = selectedExtensions.Select(ext => ext.LayerId).ToList();
            using (var blockTable = database.BlockTableId.GetObjectAs<BlockTable>(false, false, true))
            {
                foreach (ObjectId objectId in blockTable)
                {
                    var btr = objectId.GetObjectAs<BlockTableRecord>(false, false, true);
                    var selectionEntities = GetEntities(btr);
                    foreach (var entity in selectionEntities)
                    {
                        // The id list is searched linearly for each entity.
                        if(selectedIds.Contains(entity.LayerId)) entities.Add(entity);
                    }
                }
            }

            return entities;
        }

        private void ConvertLayersBtn(object sender, RoutedEventArgs e)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            // With TargetLayerIndex at -1 this indexer throws before the lock is taken or anything
            // is changed.
            var targetLayer = LayerExtensions[TargetLayerIndex].Layer;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var entityList = GetSelectedEntities(db);
                    foreach (var entity in entityList)
                    {
                        // Each entity's layer changes inside the single transaction, so the commit
                        // applies every move together and an exception before it leaves none of
                        // them committed.
                        entity.SetLayerId(targetLayer.Id, true);
                    }
                    tr.Commit();
                }
            }
            
            // Closing comes after the commit; an exception above leaves the window open.
            Close();
        }
        
        /// <summary>
        /// Lazy iterator: ids are opened one by one as the caller enumerates, and ids that
        /// TryGetObjectAs cannot give as an Entity are skipped.
        /// </summary>
        private static IEnumerable<Entity> GetEntities(BlockTableRecord btr)
        {
            foreach (ObjectId objectId in btr)
            {
                var ent = objectId.TryGetObjectAs<Entity>(true, true);
                if (ent != null)
                {
                    yield return ent;
                }
            }
        }

        #region Extension buttons
        /// <summary>
        /// Ticks every layer so all of them become sources for the conversion.
        /// </summary>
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

        /// <summary>
        /// Clears the selection of the FilterViewDt control.
        /// </summary>
        private void Click_Click(object sender, RoutedEventArgs e)
        {
            FilterViewDt.UnselectAll();
        }
        #endregion

        private void Cancel_btn(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
