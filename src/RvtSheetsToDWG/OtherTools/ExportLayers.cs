/*
 * Collects every layer of the active drawing, writes them to a tab-separated text file with one
 * layer name and color index per line, then opens that file. The constructor does all the work. It
 * reads the layer table under a document lock and a transaction, and only after both are released
 * passes the list to the export step.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using LanvoRo;
using LanvoRo.About;
using RvtSheetsToDWG.Lib;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using app = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using static LanvoRo.Lib.ObjectIdExtensions;

namespace RvtSheetsToDWG.OtherTools
{
    public class ExportLayers
    {
        public ExportLayers()
        {
            Database db = app.DocumentManager.MdiActiveDocument.Database;
            List<LayerInfo> layerInfos = new List<LayerInfo>();
            // Lock the document
            using (app.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // Start transaction
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    // Open the layer table
                    using (LayerTable layTbl = db.LayerTableId.OpenAs<LayerTable>())
                    {
                        //Iterate through the layer table
                        foreach (ObjectId layerId in layTbl)
                        {
                            // Get layer
                            var layer = layerId.GetObjectAs<LayerTableRecord>();
                            // Each record is wrapped in a LayerInfo, which supplies the name and
                            // color index written later.
                            layerInfos.Add(new LayerInfo(layer));
                        }
                    }
                    trans.Commit();
                }
            }
            ExportLayersCmd(layerInfos);
        }

        private void ExportLayersCmd(List<LayerInfo> layerInfos)
        {
            // When the save step reports false, the method returns and no file is written or
            // opened.
            bool saved = new BrownSavePath().BrownSaveLayerFile();
            if (!saved) return;
            StringBuilder textAll = new StringBuilder();
            textAll.AppendLine("# QuateVik (SellaTro) - AutoCAD Export Layers\t\t\t\t");
            textAll.AppendLine("# Layer name <> Color number\t\t\t\t");
            textAll.AppendLine("# -----------------------------------------------------\t\t\t\t");
            foreach (var layerInfo in layerInfos)
            {
                string layerName = layerInfo.FullName;
                // Each line is the full layer name, a tab, then the color index.
                string clrIndex = "\t" + layerInfo.ColorIndex.ToString();
                textAll.AppendLine(layerName + clrIndex);
            }
            File.WriteAllText(BrownSavePath.ExportFileTxt, textAll.ToString());
            // UseShellExecute opens the file with whatever program the system associates with its
            // extension.
            Process.Start(new ProcessStartInfo(BrownSavePath.ExportFileTxt) { UseShellExecute = true });
        }
    }
}
