/*
 * Copies the model space of a side database into the active drawing's model space and lays each
 * import out to the right of the previous one. Copy collects raster image file paths, clones the
 * valid entities with WblockCloneObjects, restores missing image paths in FixImages, then shifts
 * the clones with Move. The ref point maxP is the shared cursor. Move places the import's
 * lower-left extent at it and advances it for the next call.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using RvtSheetsToDWG.Lib;
using static LanvoRo.Lib.ObjectIdExtensions;

namespace RvtSheetsToDWG.Services
{
    public class CopyModelSpaceService
    {
        public void Copy(Database importDb, ref Point2d maxP, out Vector3d move, out bool isEmptyModelSpace)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                using (var importMS = importDb.Ms())
                {
                    var importIds = importMS.OfType<ObjectId>().Where(id => id.IsFullyValid()).ToArray();
                    if (!importIds.Any())
                    {
                        // An empty model space yields a move equal to the cursor itself and leaves
                        // maxP unchanged.
                        move = new Vector3d(maxP.X, maxP.Y, 0);
                        isEmptyModelSpace = true;
                    }
                    else
                    {
                        isEmptyModelSpace = false;
                        IdMapping map = new IdMapping();
                        var imgsIds = new ObjectIdCollection(importIds);
                        // Copy images references
                        var imageFileNames = new Dictionary<string, string>();
                        // Source-to-active file names are recorded before cloning. When several
                        // images share a source file, the first one's active name is kept.
                        foreach (ObjectId id in imgsIds)
                        {
                            using (var image = id.TryOpenAs<RasterImage>())
                            {
                                if (image is null)
                                    continue;
                                using var imageDef = image.ImageDefId.TryOpenAs<RasterImageDef>();
                                if (imageDef is null)
                                    continue;
                                if (imageFileNames.ContainsKey(imageDef.SourceFileName))
                                    continue;
                                imageFileNames.Add(imageDef.SourceFileName, imageDef.ActiveFileName);
                            }
                        }
                        var ownerTargetId = db.MsId();
                        var importMsIdCollection = new ObjectIdCollection(importIds);
                        // MangleName adds incoming duplicate symbol records under altered names
                        // instead of overwriting those already in the drawing.
                        db.WblockCloneObjects(importMsIdCollection, ownerTargetId, map,
                                DuplicateRecordCloning.MangleName, false);
                        // The mapping yields the clone's id for each source id, in the same order
                        // as importIds.
                        var copyIds = importIds.Select(importId => map[importId].Value).ToArray();
                        FixImages(copyIds, imageFileNames);
                        Move(importDb, copyIds, ref maxP, out move);
                    }
                }
                tr.Commit();
            }
        }
        private void Move(Database importDb, ObjectId[] copyIds, ref Point2d maxP, out Vector3d move)
        {
            // Extents are read only after the import database is switched to model space.
            if (!importDb.TileMode)
                importDb.TileMode = true;
            // Example: maxP (100,0), Extmin (5,2) and Extmax (45,20) give move (95,-2) and width
            // 40. The cursor maxP then becomes (152,0), leaving a 30% gap before the next import.
            move = new Vector3d(maxP.X, maxP.Y, 0) - new Vector3d(importDb.Extmin.X, importDb.Extmin.Y, 0);
            var width = importDb.Extmax.X - importDb.Extmin.X;
            maxP = new Point2d(maxP.X + (width + width * 0.3), maxP.Y); // Export separate by a 30% free space
            var transform = Matrix3d.Displacement(move);
            foreach (ObjectId id in copyIds)
                id.GetObjectAs<Entity>().TransformBy(transform);
        }
        private void FixImages(ObjectId[] copyIds, Dictionary<string, string> imageFileNames)
        {
            foreach (ObjectId id in copyIds)
            {
                var image = id.TryGetObjectAs<RasterImage>();
                if (image is null)
                    continue;
                var imageDef = image.ImageDefId.GetObjectAs<RasterImageDef>(true);
                // A cloned image keeps its definition's active path if one is already set.
                // Otherwise the path recorded before cloning is restored, matched by source file
                // name.
                if (string.IsNullOrEmpty(imageDef.ActiveFileName))
                    if (imageFileNames.TryGetValue(imageDef.SourceFileName, out string activeFileName))
                        imageDef.ActiveFileName = activeFileName;
            }
        }
    }
}
