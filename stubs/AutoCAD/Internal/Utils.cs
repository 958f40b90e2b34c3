// Stand-in for the AutoCAD .NET API (host not available here).
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Internal;

public static class Utils
{
    /// <summary>The entity last added to the working drawing (model or paper space); the null id when there is none.</summary>
    public static ObjectId EntLast() =>
        Editor.DrawingEntities(HostApplicationServices.WorkingDatabase)
            .Select(e => e.Entity.Id)
            .DefaultIfEmpty(ObjectId.Null)
            .MaxBy(id => id.Handle);
}
