/*
 * Locks the active drawing, walks every block table record in one transaction and opens each
 * entity inside for write to reset its colour, so all changes land in a single commit.
 */
using Autodesk.AutoCAD.DatabaseServices;

using app = Autodesk.AutoCAD.ApplicationServices.Application;

namespace RvtSheetsToDWG.OtherTools
{
    public class ChangeEntityColor
    {
        /// <summary>
        /// Sets the colour of every object of the drawing, in model space, the layouts and the block
        /// definitions, to ByLayer.
        /// </summary>
        public void ChangeEntityColorToLayerColor()
        {
            var doc = app.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            using (doc.LockDocument())
            {
                using (var transaction = db.TransactionManager.StartTransaction())
                {
                    var blockTable = (BlockTable)transaction.GetObject(db.BlockTableId, OpenMode.ForRead);
                    foreach (ObjectId btrId in blockTable)
                    {
                        var btr = (BlockTableRecord)transaction.GetObject(btrId, OpenMode.ForRead);
                        foreach (ObjectId id in btr)
                        {
                            // Passing false then true skips erased objects and still opens
                            // entities on locked layers, so those are recoloured too; non-entities
                            // are ignored.
                            if (transaction.GetObject(id, OpenMode.ForWrite, false, true) is Entity entity)
                            {
                                // Colour index 256 is ByLayer.
                                entity.ColorIndex = 256;
                            }
                        }
                    }

                    // If this commit is skipped, disposing the transaction rolls back every colour
                    // change.
                    transaction.Commit();
                }
            }
        }
    }
}
