/*
 * Registers the MsAuditProject command, which audits the active drawing's database with both flags
 * set. If the audit throws, it writes a failure line to the command line instead.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;

using app = Autodesk.AutoCAD.ApplicationServices.Application;

namespace RvtSheetsToDWG.OtherTools
{
    public class Audit
    {
        [CommandMethod("MsAuditProject")]
        public void AuditProject()
        {
            Document doc = app.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            try
            {
                bool fixErrors = true;	// If true, errors will be corrected
                bool reportOnly = true;
                // Any exception here is swallowed, and only the message below reports it.
                doc.Database.Audit(fixErrors, reportOnly);
            }
            catch
            {
                ed.WriteMessage("Unable to audit the drawing\n");
            }
        }
    }
}
