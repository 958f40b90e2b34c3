/*
 * Lets the user move dimensions from the ticked dimension styles to one target style in the active
 * AutoCAD drawing. The constructor fills DimExtensions from the drawing's dimension style table.
 * The user picks the target in a combo bound two-way to TargetDimIndex. The convert button then
 * walks every block table record, collects the Dimension entities whose style is ticked, and
 * reassigns them inside one locked transaction. The collection and the index are static, so every
 * open instance of the window shares them, and each new instance rebuilds them.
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
    public partial class ConvertDims : MetroWindow
    {
        public List<string> DimStyleList {get; set;}
        /// <summary>
        /// Position in both DimExtensions and DimStyleList, which share one order because both come
        /// from the same sorted collection.
        /// </summary>
        public static int TargetDimIndex {get; set;}
        public static ObservableCollection<DimExtension> DimExtensions { get; set; } = new ObservableCollection<DimExtension>();
        /// <summary>
        /// Only its ResourcesFolder is read here, to locate the window icon.
        /// </summary>
        private readonly MNConstraint mlaConstraint = new MNConstraint();
        
        public ConvertDims()
        {
            // The lists are filled before the bindings read them.
            BuildDimList();
            InitializeComponent();
            MaterialDesignThemes.Wpf.ShadowAssist.SetShadowDepth(this, MaterialDesignThemes.Wpf.ShadowDepth.Depth0);
            
            DataContext = this;
            Icon = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, "About.ico")));
            MainWindow.Title = "CONVERT DIMENSION STYLE - VER: " + InitializeUtils.AssemVersion;
        }
        
        private void BuildDimList()
        {
            // Starts with a fresh collection so a reopened window does not append to the styles
            // listed by an earlier one.
            DimExtensions = new ObservableCollection<DimExtension>();
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    using (var dimTable = db.DimStyleTableId.OpenAs<DimStyleTable>(true, true, true))
                    {
                        foreach (ObjectId id in dimTable)
                        {
                            var dim = id.GetObjectAs<DimStyleTableRecord>(true, false, true);
                            DimExtensions.Add(new DimExtension(dim));
                        }
                    }
                    tr.Commit();
                }
            }
            
            // Sorting builds a new collection rather than reordering in place, so DimStyleList and
            // TargetDimIndex below follow the sorted order.
            DimExtensions = new ObservableCollection<DimExtension>(DimExtensions.OrderBy(ext => ext.FullName, new SemiNumericComparer()));
            DimStyleList = DimExtensions.Select(ext => ext.FullName).ToList();
            // FindIndex returns the first name equal to the first name, so the index is 0 whenever
            // any style exists; with no styles FirstOrDefault gives null, nothing matches and the
            // index is -1.
            TargetDimIndex = DimStyleList.FindIndex(ext => ext == DimStyleList.FirstOrDefault());
        }

        /// <summary>
        /// Reads the index through the static property that the combo's SelectedIndex binds to
        /// two-way. The style record was closed with BuildDimList's transaction, so it is opened
        /// again by its id to be read.
        /// </summary>
        private void TargetView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dimExtension = DimExtensions[TargetDimIndex];
            using (var dimStyle = dimExtension.DimStyleId.OpenAs<DimStyleTableRecord>())
            {
                DimProperties.Text = $"Scale: {dimStyle.Dimscale}";
            }
        }
        
        /// <summary>
        /// Walks every block table record, so dimensions in model space, layouts and block
        /// definitions are all collected. It keeps those whose DimensionStyle id belongs to a
        /// ticked style, and returns an empty list when nothing is ticked. It starts no transaction
        /// of its own and runs inside the one ConvertDimsBtn commits.
        /// </summary>
        private static List<Dimension> GetSelectedEntities(Database database)
        {
            var dims = new List<Dimension>();
            var selectedExtensions = DimExtensions.Where(ext => ext.IsSelected).ToList();
            var selectedIds = selectedExtensions.Select(ext => ext.DimStyleId).ToList();
            using (var blockTable = database.BlockTableId.GetObjectAs<BlockTable>(false, false, true))
            {
                foreach (ObjectId objectId in blockTable)
                {
                    var btr = objectId.GetObjectAs<BlockTableRecord>(false, false, true);
                    var entities = GetEntities(btr);
                    foreach (var entity in entities)
                    {
                        if (entity is Dimension dim)
                        {
                            // Entities that are not dimensions are skipped, and the id list is
                            // searched linearly for each dimension.
                            if(selectedIds.Contains(dim.DimensionStyle)) dims.Add(dim);
                        }
                    }
                }
            }

            return dims;
        }

        private void ConvertDimsBtn(object sender, RoutedEventArgs e)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            // The target is read before the lock; with TargetDimIndex at -1 this indexer throws
            // before anything is changed.
            var targetDim = DimExtensions[TargetDimIndex].DimStyle;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var dims = GetSelectedEntities(db);
                    foreach (var dim in dims)
                    {
                        // Only the style id changes. All reassignments share one transaction, so
                        // the commit applies them together, and an exception before it leaves
                        // every change uncommitted.
                        dim.DimensionStyle = targetDim.Id;
                    }
                    tr.Commit();
                }
            }
            
            // The window closes only after the commit; an exception above propagates out of the
            // handler and leaves it open.
            Close();
        }
        
        /// <summary>
        /// Lazy iterator: each id is opened only when the caller's foreach reaches it, and ids for
        /// which TryGetObjectAs gives null are skipped.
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
        /// Ticks every style so all of them become sources for the conversion; SelectNone_Checked
        /// clears them again.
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
