/*
 * A window that moves picked drawing objects onto one chosen layer and, per kind, one dimension
 * style, text style or hatch pattern. The constructor reads the selection into EntityExtensions,
 * fills parallel lists of style names and table records from the active drawing, then preselects
 * targets from the first matching picked object. Convert All finds the picked objects again by id
 * and expands any block reference into its definition's objects. It then applies the layer,
 * dimension, text and hatch steps in that order inside one transaction. The selected indices are
 * static properties, except the text index, so they are shared by every open window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows.Data;
using MahApps.Metro.Controls;
using QuateVik;
using MNConstraint = LanvoRo.Resources.MNConstraint;
using RvtSheetsToDWG.Lib;
using Visibility = System.Windows.Visibility;
using static LanvoRo.Lib.ObjectIdExtensions;

namespace RvtSheetsToDWG.ConvertEntity
{
    /// <summary>
    /// Interaction logic for ConvertEntitesWd.xaml
    /// </summary>
    public partial class ConvertEntitiesWd
    {
        /// <summary>
        /// Supplies only the resources folder the window icon is loaded from.
        /// </summary>
        private readonly MNConstraint mlaConstraint = new MNConstraint();
        /// <summary>
        /// Each name list is filled in the same order as its record list below, so one combo box
        /// index picks both the shown name and the record whose Id is applied.
        /// </summary>
        public List<string> DimStyleList { get; set; } = new List<string>();
        public List<string> LayerNameList { get; set; } = new List<string>();
        public List<string> TextStyleList { get; set; } = new List<string>();
        /// <summary>
        /// Applied to every converted hatch; stays 1 unless a binding changes it.
        /// </summary>
        public double PatternScale { get; set; } = 1;
        public List<string> HatchList { get; set; } = new List<string>();

        /// <summary>
        /// Records are kept so a selected index maps straight to an ObjectId when converting.
        /// </summary>
        private List<LayerTableRecord> _layers = new List<LayerTableRecord>();
        private List<DimStyleTableRecord> _dimStyles = new List<DimStyleTableRecord>();
        private List<TextStyleTableRecord> _textStyles = new List<TextStyleTableRecord>();

        /// <summary>
        /// Order matters: the lists must exist before InitializeComponent, and SetTargetList needs
        /// the named controls it creates.
        /// </summary>
        public ConvertEntitiesWd(PromptSelectionResult psr)
        {
            // The lists are filled before the bindings read them.
            EntityExtensions = new ObservableCollection<EntityExtension>();
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The picked objects stay open in this outer transaction until SetTargetList has read
            // them.
            using var tr = doc.TransactionManager.StartTransaction();
            
            // BuildEntityList is lazy, so its inner transaction runs during this loop and ends
            // once the last picked object is read.
            foreach (var e in BuildEntityList(doc, psr))
            {
                EntityExtensions.Add(new EntityExtension(e));
            }

            // Each builder takes its own document lock and transaction.
            BuildLayerList();
            BuildDimList();
            BuildTextList();
            BuildHatchList();

            // Creates DimListCtrl, TextListCtrl and HatchListCtrl, which SetTargetList disables.
            InitializeComponent();

            MaterialDesignThemes.Wpf.ShadowAssist.SetShadowDepth(this, MaterialDesignThemes.Wpf.ShadowDepth.Depth0);
            Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, "About.ico")));
            MainWindow.Title = "CONVERT ENTITIES - VER: " + InitializeUtils.AssemVersion;

            SetTargetList();
            // Set after the indices so the bindings first read the preselected targets.
            DataContext = this;
            tr.Commit();
        }

        /// <summary>
        /// Yields each picked object opened for read; the cast throws if a selected id is not an
        /// Entity.
        /// </summary>
        private IEnumerable<Entity> BuildEntityList(Document doc, PromptSelectionResult psr)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (SelectedObject selectedObject in psr.Value)
                {
                    yield return (Entity)tr.GetObject(selectedObject.ObjectId, OpenMode.ForRead);
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Collects every layer record and its name in table order, which fixes the meaning of
        /// TargetLayerIndex.
        /// </summary>
        private void BuildLayerList()
        {
            var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    using (var layerTable = db.LayerTableId.OpenAs<LayerTable>(true, true, true))
                    {
                        foreach (var objId in layerTable)
                        {
                            var layer = objId.GetObjectAs<LayerTableRecord>(true, false, true);
                            _layers.Add(layer);
                            LayerNameList.Add(layer.Name);
                        }
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Same pattern as BuildLayerList, for dimension styles; the order here fixes the meaning
        /// of TargetDimIndex.
        /// </summary>
        private void BuildDimList()
        {
            var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    using (var dimStyleTable = db.DimStyleTableId.OpenAs<DimStyleTable>(true, true, true))
                    {
                        foreach (var objId in dimStyleTable)
                        {
                            var dimStyle = objId.GetObjectAs<DimStyleTableRecord>(true, false, true);
                            _dimStyles.Add(dimStyle);
                            DimStyleList.Add(dimStyle.Name);
                        }
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Same pattern again, for text styles; the order here fixes the meaning of
        /// TargetTextIndex.
        /// </summary>
        private void BuildTextList()
        {
            var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    using (var textStyleTable = db.TextStyleTableId.OpenAs<TextStyleTable>(true, true, true))
                    {
                        foreach (var objId in textStyleTable)
                        {
                            var textStyle = objId.GetObjectAs<TextStyleTableRecord>(true, false, true);
                            _textStyles.Add(textStyle);
                            TextStyleList.Add(textStyle.Name);
                        }
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Only names are kept for hatches, since the conversion passes the pattern name rather
        /// than a record.
        /// </summary>
        private void BuildHatchList()
        {
            foreach (var pattern in HatchPatterns.Instance.AllPatterns)
            {
                HatchList.Add(pattern.ToString());
            }

            // Sorting only HatchList is harmless because no record list is indexed in parallel
            // with it. The list is replaced, not sorted in place.
            HatchList = HatchList.OrderBy(s => s, new SemiNumericComparer()).ToList();
        }

        /// <summary>
        /// Each preselection takes the style or pattern of the first matching object. IndexOf gives
        /// -1 when that name is not in the list, which leaves the combo box with no selection; a
        /// kind with no picked object also gets -1, so Convert All leaves that kind alone.
        /// </summary>
        private void SetTargetList()
        {
            var entities = EntityExtensions.Select(ext => ext.EntityObj).ToList();
            var firstEntity = entities.FirstOrDefault();
            // The layer is preselected from whatever kind the first picked object is, not from a
            // matching kind.
            TargetLayerIndex = LayerNameList.IndexOf(firstEntity.Layer);

            //- get dimension style
            var dimEntity = entities.FirstOrDefault(ent => ent is Dimension) as Dimension;
            // With no picked dimension the dimension combo box is disabled and the index stays -1.
            if (dimEntity == null)
            {
                DimListCtrl.IsEnabled = false;
                TargetDimIndex = -1;
            }
            else
            {
                TargetDimIndex = DimStyleList.IndexOf(dimEntity.DimensionStyleName);
            }

            //- get text style
            var textEntity = entities.FirstOrDefault(ent => ent is MText || ent is DBText);
            if (textEntity == null)
            {
                TextListCtrl.IsEnabled = false;
                TargetTextIndex = -1;
            }
            else
            {
                // The two checks cover the two text types, and at most one of them matches a given
                // object.
                if (textEntity is MText mText)
                {
                    TargetTextIndex = TextStyleList.IndexOf(mText.TextStyleName);
                }
                if (textEntity is DBText dbText)
                {
                    TargetTextIndex = TextStyleList.IndexOf(dbText.TextStyleName);
                }
            }

            // Hatch names are matched as text against the pattern strings, so a pattern not in
            // HatchPatterns gives -1.
            var hatchEntity = entities.FirstOrDefault(ent => ent is Hatch) as Hatch;
            if (hatchEntity == null)
            {
                HatchListCtrl.IsEnabled = false;
                TargetHatchIndex = -1;
            }
            else
            {
                TargetHatchIndex = HatchList.IndexOf(hatchEntity.PatternName);
            }
        }

        /// <summary>
        /// Static, so each new window replaces the collection that earlier windows bound to.
        /// </summary>
        public static ObservableCollection<EntityExtension> EntityExtensions { get; set; } = new ObservableCollection<EntityExtension>();

        /// <summary>
        /// Enumerates one block table record and skips any id that TryGetObjectAs cannot open as an
        /// Entity.
        /// </summary>
        private static IEnumerable<Entity> GetEntities(BlockTableRecord btr)
        {
            foreach (var objectId in btr)
            {
                var ent = objectId.TryGetObjectAs<Entity>(true, true);
                if (ent is null)
                {
                    continue;
                }
                yield return ent;
            }
        }

        public static int TargetDimIndex { get; set; }
        public static int TargetLayerIndex { get; set; }
        /// <summary>
        /// Unlike the other target indices, this one is per window.
        /// </summary>
        public int TargetTextIndex { get; set; }

        public static int TargetHatchIndex { get; set; }

        private void Cancel_btn(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Gathers the objects to change, runs the four conversions inside one lock and
        /// transaction, commits, then closes the window.
        /// </summary>
        private void ConvertAllBtn(object sender, RoutedEventArgs e)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                using (doc.LockDocument())
                {
                    var entities = new List<Entity>();
                    // Objects are found again by id in a fresh transaction because the ones read
                    // by the constructor belonged to its transaction.
                    foreach (var ent in FilterEntities(db))
                    {
                        entities.Add(ent);
                        // Only one level is expanded: a nested block reference inside a definition
                        // is changed itself, but its own contents are not added.
                        if (ent is BlockReference br)
                        {
                            entities.AddRange(GetEntitiesWithinBlock(br));
                        }
                    }
                    //- Layer Cmd
                    ConvertLayerCmd(entities);
                    //- Dim Cmd
                    ConvertDimCmd(entities);
                    // Every step gets the same list and filters by type itself, so one mixed
                    // selection can change layer, style and pattern together.
                    ConvertTextCmd(entities);
                    ConvertHatchCmd(entities);
                }
                tr.Commit();
            }

            Close();
        }

        /// <summary>
        /// Walks every block table record, which includes model space, layouts and block
        /// definitions. It yields only entities whose id was in the original selection.
        /// </summary>
        private IEnumerable<Entity> FilterEntities(Database database)
        {
            using (var blockTable = database.BlockTableId.GetObjectAs<BlockTable>(false, false, true))
            {
                // A plain list, so each Contains check scans all selected ids.
                var objectIds = EntityExtensions.Select(ext => ext.EntityId).ToList();
                   
                foreach (var objectId in blockTable)
                {
                    foreach (var entity in GetEntities(objectId.GetObjectAs<BlockTableRecord>(true, false, true)))
                    {
                        if (objectIds.Contains(entity.Id))
                        {
                            yield return entity;
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Opens the shared block definition, so changes made to these objects show in every
        /// reference to that block, not just the picked one.
        /// </summary>
        private static IEnumerable<Entity> GetEntitiesWithinBlock(BlockReference br)
        {
            return ((BlockTableRecord)br.BlockTableRecord.GetObject(OpenMode.ForRead))
                .Cast<ObjectId>().Select(id => (Entity)id.GetObject(OpenMode.ForRead));
        }

        /// <summary>
        /// Runs first in ConvertAllBtn and upgrades every entity to write, which the later steps
        /// rely on when they assign properties.
        /// </summary>
        private void ConvertLayerCmd(List<Entity> entities)
        {
            var layer = _layers[TargetLayerIndex];
            foreach (var ent in entities)
            {
                if (!ent.IsWriteEnabled)
                {
                    ent.UpgradeOpen();
                }
                // The true argument also applies the layer to sub-entities.
                ent.SetLayerId(layer.Id, true);
            }
        }

        /// <summary>
        /// Returns without changes when no dimension style is selected, for example when no
        /// dimension was picked.
        /// </summary>
        private void ConvertDimCmd(List<Entity> entities)
        {
            if (TargetDimIndex < 0)
            {
                return;
            }
            // Valid because DimStyleList and _dimStyles share one order.
            var dimStyle = _dimStyles[TargetDimIndex];
            foreach (var ent in entities)
            {
                if (ent is Dimension dim)
                {
                    dim.DimensionStyle = dimStyle.Id;
                }
            }
        }

        /// <summary>
        /// Returns early on -1 like the dimension step; otherwise both text types get the style at
        /// the same index in _textStyles.
        /// </summary>
        private void ConvertTextCmd(List<Entity> entities)
        {
            if (TargetTextIndex < 0)
            {
                return;
            }
            var textStyle = _textStyles[TargetTextIndex];
            foreach (var ent in entities)
            {
                if (ent is MText mtext)
                {
                    mtext.TextStyleId = textStyle.Id;
                }

                if (ent is DBText dbtext)
                {
                    dbtext.TextStyleId = textStyle.Id;
                }
            }
        }

        private void ConvertHatchCmd(List<Entity> entities)
        {
            // An index of -1 means no pattern is selected, for example when the first hatch's
            // pattern was not in the list or no hatch was picked. The hatch step is then skipped
            // so the list is not indexed with -1.
            if (TargetHatchIndex < 0)
            {
                return;
            }
            // The name is read from the sorted HatchList, so the sort order does not matter here.
            var hatchName = HatchList[TargetHatchIndex];
            foreach (var ent in entities)
            {
                if (ent is Hatch hatch)
                {
                    // The scale is set before the pattern is reapplied, and the hatch keeps its
                    // existing pattern type, so only the name and scale change.
                    hatch.PatternScale = PatternScale;
                    hatch.SetHatchPattern(hatch.PatternType, hatchName);
                }
            }            
        }
    }
}
