using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LanvoRo.Lib;

namespace LanvoRo.Services
{
    using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

    /// <summary>
    /// Adds one imported paper-space layout to the active drawing, after CopyModelSpaceService has
    /// placed that file's model space.
    /// </summary>
    public class CopyLayoutService
    {
        /// <summary>
        /// The new layout is named newLayoutName, with " (1)", " (2)"... added when that name is
        /// taken. It takes over the imported layout's plot settings and paper-space objects; each
        /// viewport's view is shifted by move so it shows the same model-space content at its new
        /// place. An empty model space was not moved, so its views stay.
        /// </summary>
        public void Copy(Layout importLayout, string newLayoutName, Vector3d move, bool isEmptyModelSpace)
        {
            var acDoc = AcApp.DocumentManager.MdiActiveDocument;
            var acCdb = acDoc.Database;
            var layoutManager = LayoutManager.Current;
            var layoutName = newLayoutName;
            for (var i = 1; layoutManager.LayoutExists(layoutName); i++)
            {
                layoutName = $"{newLayoutName} ({i})";
            }

            using (var tr = acDoc.TransactionManager.StartTransaction())
            {
                var layout = layoutManager.CreateLayout(layoutName).GetObjectAs<Layout>();
                layout.CopyFrom(importLayout);

                // The new layout has an overall viewport of its own, so the imported one is left
                // out.
                var importViewports = importLayout.GetViewports();
                var overallViewportId = importViewports.Count > 0 ? importViewports[0] : ObjectId.Null;
                var importIds = new ObjectIdCollection();
                using (var importPs = importLayout.BlockTableRecordId.OpenAs<BlockTableRecord>(false))
                {
                    foreach (ObjectId id in importPs)
                    {
                        if (id.IsFullyValid() && id != overallViewportId) importIds.Add(id);
                    }
                }

                var map = new IdMapping();
                acCdb.WblockCloneObjects(importIds, layout.BlockTableRecordId, map, DuplicateRecordCloning.MangleName,
                    false);

                if (!isEmptyModelSpace)
                {
                    foreach (ObjectId importId in importIds)
                    {
                        var viewport = map[importId].Value.TryGetObjectAs<Viewport>();
                        if (viewport == null) continue;
                        viewport.ViewCenter = new Point2d(viewport.ViewCenter.X + move.X, viewport.ViewCenter.Y + move.Y);
                    }
                }

                tr.Commit();
            }
        }
    }
}
