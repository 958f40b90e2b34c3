/*
 * Locks the active document and, in one transaction, goes through the model-space and paper-space
 * blocks the options select, exploding block references first when asked. Each raster image found
 * becomes an Ole2Frame laid over the image's box, on the image's layer and built from the file its
 * definition is currently loaded from, and the image is erased. Once all spaces are done, the
 * image definitions that were emptied are erased too. If anything throws before the commit, the
 * transaction is disposed uncommitted and every change, explosions included, is undone.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.RasterToOle
{
    /// <summary>
    /// Replaces raster images by OLE objects of the same picture, at the image's place and size, so
    /// the drawing no longer depends on the image files. ConvertRasterWd binds the options and
    /// saves them in OleCmd.json.
    /// </summary>
    public class RasterToOLE : AboutMe.Lib.ViewModelBase
    {
        private bool _convertInLayout;
        private bool _convertInModel;
        private bool _explode;

        public bool ConvertInLayout
        {
            get => _convertInLayout;
            set
            {
                _convertInLayout = value;
                OnPropertyChanged();
            }
        }

        public bool ConvertInModel
        {
            get => _convertInModel;
            set
            {
                _convertInModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Explodes the block references first, so the images inside them are reached too.
        /// </summary>
        public bool Explode
        {
            get => _explode;
            set
            {
                _explode = value;
                OnPropertyChanged();
            }
        }

        public void BindRaster()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            using (doc.LockDocument())
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    var modelSpaceId = SymbolUtilityServices.GetBlockModelSpaceId(db);
                    var imageDefIds = new HashSet<ObjectId>();
                    foreach (ObjectId btrId in blockTable)
                    {
                        var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForWrite);
                        // Only layout blocks are converted: model space follows ConvertInModel and
                        // every paper-space layout follows ConvertInLayout. Plain block
                        // definitions are skipped, so images inside them are reached only through
                        // Explode.
                        if (!btr.IsLayout || !(btrId == modelSpaceId ? ConvertInModel : ConvertInLayout)) continue;
                        // Exploding runs before the ids are listed, so the images that come out of
                        // the blocks are in the list taken next.
                        if (Explode) ExplodeBlocks(tr, btr);
                        // The ids are copied to a list first because appending frames changes the
                        // record while it is walked; the new frames are not visited again.
                        foreach (var id in btr.Cast<ObjectId>().ToList())
                        {
                            // The image is opened for write even on a locked layer, so it can be
                            // erased there as well.
                            if (tr.GetObject(id, OpenMode.ForWrite, false, true) is not RasterImage image) continue;
                            var imageDef = (RasterImageDef)tr.GetObject(image.ImageDefId, OpenMode.ForRead);
                            // GeometricExtents is an axis-aligned box in world coordinates, so a
                            // rotated image gets the box around it. Example: min (10,5) and max
                            // (30,20) give location (10,5), width 20 and height 15.
                            var extents = image.GeometricExtents;
                            var ole = new Ole2Frame
                            {
                                Location = extents.MinPoint,
                                WcsWidth = extents.MaxPoint.X - extents.MinPoint.X,
                                WcsHeight = extents.MaxPoint.Y - extents.MinPoint.Y,
                                SourceFileName = imageDef.ActiveFileName,
                                Layer = image.Layer
                            };
                            btr.AppendEntity(ole);
                            tr.AddNewlyCreatedDBObject(ole, true);
                            // The set keeps each definition once, even when several images show
                            // it.
                            imageDefIds.Add(image.ImageDefId);
                            image.Erase();
                        }
                    }

                    // A definition goes once no image is left that shows it.
                    foreach (ObjectId btrId in blockTable)
                    {
                        var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                        foreach (ObjectId id in btr)
                        {
                            // Erased images are not enumerated, so this scan sees only images that
                            // survived, in every block record including unconverted spaces and
                            // block definitions, and their definitions are kept.
                            if (tr.GetObject(id, OpenMode.ForRead) is RasterImage image) imageDefIds.Remove(image.ImageDefId);
                        }
                    }

                    foreach (var defId in imageDefIds)
                    {
                        tr.GetObject(defId, OpenMode.ForWrite).Erase();
                    }

                    tr.Commit();
                }
            }
        }

        private static void ExplodeBlocks(Transaction tr, BlockTableRecord btr)
        {
            foreach (var id in btr.Cast<ObjectId>().ToList())
            {
                if (tr.GetObject(id, OpenMode.ForWrite, false, true) is not BlockReference blockReference) continue;
                // The parts go into the same space, and a nested reference among them is not
                // exploded again because the id list was taken before; images two levels deep stay
                // inside their block.
                blockReference.ExplodeToOwnerSpace();
                blockReference.Erase();
            }
        }
    }
}
