using Autodesk.AutoCAD.DatabaseServices;

using app = Autodesk.AutoCAD.ApplicationServices.Application;

namespace RvtSheetsToDWG.OtherTools
{
    public class GetAllMText
    {
        /// <summary>
        /// Turns off the background fill of the MText on the paper-space layouts; model space is
        /// left as it is.
        /// </summary>
        public static void RemoveMtextBackgroundLayout()
        {
            ForEachMText(true, mText => mText.BackgroundFill = false);
        }

        /// <summary>
        /// Sets every MText's defined width to 0, so imported text is no longer wrapped at the width
        /// it had in its source; its own line breaks stay.
        /// </summary>
        public static void ChangeTxtWidth()
        {
            ForEachMText(false, mText => mText.Width = 0);
        }

        private static void ForEachMText(bool layoutsOnly, System.Action<MText> change)
        {
            var doc = app.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            using (doc.LockDocument())
            {
                using (var transaction = db.TransactionManager.StartTransaction())
                {
                    var blockTable = (BlockTable)transaction.GetObject(db.BlockTableId, OpenMode.ForRead);
                    var modelSpaceId = SymbolUtilityServices.GetBlockModelSpaceId(db);
                    foreach (ObjectId btrId in blockTable)
                    {
                        var btr = (BlockTableRecord)transaction.GetObject(btrId, OpenMode.ForRead);
                        if (layoutsOnly && (!btr.IsLayout || btrId == modelSpaceId)) continue;
                        foreach (ObjectId id in btr)
                        {
                            if (transaction.GetObject(id, OpenMode.ForWrite, false, true) is MText mText)
                            {
                                change(mText);
                            }
                        }
                    }

                    transaction.Commit();
                }
            }
        }
    }
}
