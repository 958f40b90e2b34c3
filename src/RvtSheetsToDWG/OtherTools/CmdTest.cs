/*
 * Test routines that drive AutoCAD commands from code. Each one draws geometry by feeding
 * command-line input through the editor, then zooms to the newest entity.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using app = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace RvtSheetsToDWG.OtherTools
{
    public class CmdTest
    {
        public void ZoomEntLast()
        {
            var ed = app.DocumentManager.MdiActiveDocument.Editor;
            var id = Utils.EntLast();
            if (id != ObjectId.Null)
            {
                // The empty string ends object selection, and the second ZOOM then scales the view
                // out to 80%.
                ed.Command("_.ZOOM", "_object", id, "");
                ed.Command("_.ZOOM", ".8x");
            }
        }

        public async void LineAndCircleCmd()
        {
            var ed = app.DocumentManager.MdiActiveDocument.Editor;
            // One call chains both commands: the empty string ends LINE after its single segment,
            // then CIRCLE receives a centre at the origin and a radius of 10.
            await ed.CommandAsync("_.LINE", new Point3d(-10, -10, 0), new Point3d(10, 10, 0), "",
                                  "_.CIRCLE", Point3d.Origin, 10);
            ZoomEntLast();
        }

        public async void CircleCmd()
        {
            var ed = app.DocumentManager.MdiActiveDocument.Editor;
            // Here each prompt answer goes through a separate awaited call, and the command stays
            // active between them.
            await ed.CommandAsync("_.CIRCLE");
            await ed.CommandAsync("0,0");
            await ed.CommandAsync("10");
            ZoomEntLast();
        }

        public async void PolylineCmd()
        {
            var ed = app.DocumentManager.MdiActiveDocument.Editor;
            var pts = new Point2d[] {new Point2d(0, -10), new Point2d(10, 0),
                                     new Point2d(0, 10), new Point2d(-10, 0) };
            await ed.CommandAsync("_.PLINE");
            foreach (var pt in pts)
                await ed.CommandAsync(pt);
            await ed.CommandAsync("_close");
            ZoomEntLast();
        }
    }
}
