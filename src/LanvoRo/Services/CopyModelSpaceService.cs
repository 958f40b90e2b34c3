/*
 * Copies every valid model-space entity of a side database into the active drawing's model space,
 * inside one transaction. Raster image file names are recorded before the clone and restored on
 * the cloned definitions where the clone left them empty. The copies are then shifted so that the
 * import's lower-left extent lands on maxP. maxP is advanced to the right for the next import, and
 * the shift is returned for the layout copy that follows.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LanvoRo.Lib;

namespace LanvoRo.Services
{
    using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

    public class CopyModelSpaceService
    {
        public void Copy(Database importDb, ref Point2d maxP, out Vector3d move, out bool isEmptyModelSpace)
        {
            var acDoc = AcApp.DocumentManager.MdiActiveDocument;
            var acCdb = acDoc.Database;
            using (var tr = acDoc.TransactionManager.StartTransaction())
            {
                using (var importMs = importDb.Ms(false))
                {
                    var importIds = importMs.OfType<ObjectId>()
                        .Where(id => id.IsFullyValid())
                        .ToArray();
                    // With nothing to copy, move is maxP itself, maxP stays as it was, and the
                    // caller is told that model space is empty.
                    if (!importIds.Any())
                    {
                        move = new Vector3d(maxP.X, maxP.Y, 0);
                        isEmptyModelSpace = true;
                        tr.Commit();
                        return;
                    }

                    isEmptyModelSpace = false;
                    var importIdsCollection = new ObjectIdCollection(importIds);

                    //copy rasters
                    var imageFileNames = new Dictionary<string, string>();
                    foreach (ObjectId id in importIdsCollection)
                    {
                        using (var rasterImage = id.TryOpenAs<RasterImage>())
                        {
                            if (rasterImage == null) continue;
                            using var oldRasterImageDef = rasterImage.ImageDefId.TryOpenAs<RasterImageDef>();
                            if (oldRasterImageDef == null) continue;
                            if (imageFileNames.ContainsKey(oldRasterImageDef.SourceFileName)) continue;
                            imageFileNames.Add(oldRasterImageDef.SourceFileName, oldRasterImageDef.ActiveFileName);
                        }
                    }

                    var acCdbMs = acCdb.MsId();
                    var map = new IdMapping();
                    // MangleName renames symbol records that clash with existing ones, and map
                    // links each source id to its clone. This is what the lookup below relies on.
                    acCdb.WblockCloneObjects(importIdsCollection, acCdbMs, map, DuplicateRecordCloning.MangleName,
                        false);

                    var copyIds = importIds
                        .Select(importId => map[importId].Value)
                        .ToArray();

                    // Must run after cloning, because it reads the cloned image definitions and
                    // fills them from the dictionary gathered above.
                    FixImages(copyIds, imageFileNames);


                    Move(importDb, copyIds, ref maxP, out move);
                }

                tr.Commit();
            }
        }

        private void Move(Database importDb, ObjectId[] copyIds, ref Point2d maxP, out Vector3d move)
        {
            // Makes model space the active space of the side database before its extents are read.
            if (importDb.TileMode == false)
                importDb.TileMode = true;
            // Example: maxP (100,0) with Extmin (10,5) and Extmax (60,40) gives move (90,-5,0).
            // deltaX is 50, and the next maxP is (100+50+15, 0) = (165,0), leaving a gap of 30% of
            // the width. Y never changes.
            move = new Vector3d(maxP.X - importDb.Extmin.X, maxP.Y - importDb.Extmin.Y, 0);

            var deltaX = importDb.Extmax.X - importDb.Extmin.X;
            maxP = new Point2d(maxP.X + deltaX + deltaX * 0.3, maxP.Y);

            var transformation = Matrix3d.Displacement(move);

            foreach (var id in copyIds)
            {
                var entity = id.GetObjectAs<Entity>();
                entity.TransformBy(transformation);
            }
        }

        private void FixImages(ObjectId[] copyIds, Dictionary<string, string> imageFileNames)
        {
            foreach (var id in copyIds)
            {
                // Entities that are not raster images are skipped.
                var image = id.TryGetObjectAs<RasterImage>();
                if (image == null) continue;
                var def = image.ImageDefId.GetObjectAs<RasterImageDef>();
                // Only an empty ActiveFileName is filled, and only when the source name was
                // recorded before cloning.
                if (string.IsNullOrEmpty(def.ActiveFileName) &&
                    imageFileNames.TryGetValue(def.SourceFileName, out string activeFileName))
                {
                    def.ActiveFileName = activeFileName;
                }
            }
        }
    }
}
