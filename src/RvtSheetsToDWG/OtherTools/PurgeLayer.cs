using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using app = Autodesk.AutoCAD.ApplicationServices.Application;

namespace RvtSheetsToDWG.OtherTools
{
    public class PurgeLayer
    {
        /// <summary>
        /// Erases the layers the drawing does not use; the drawing decides which are still
        /// referenced (by objects, as the current layer, or layer "0").
        /// </summary>
        public void PurgeLayers()
        {
            Document doc = app.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (doc.LockDocument())
            {
                using (var transaction = db.TransactionManager.StartTransaction())
                {
                    var layerTable = (LayerTable)transaction.GetObject(db.LayerTableId, OpenMode.ForRead);
                    var layerIds = new ObjectIdCollection();
                    foreach (ObjectId id in layerTable)
                    {
                        layerIds.Add(id);
                    }

                    // Purge leaves in the collection only the layers nothing refers to.
                    db.Purge(layerIds);
                    foreach (ObjectId id in layerIds)
                    {
                        transaction.GetObject(id, OpenMode.ForWrite).Erase();
                    }

                    transaction.Commit();
                }
            }
        }
    }
}
