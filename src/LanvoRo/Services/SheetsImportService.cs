/*
 * Imports one DWG file into the active drawing. Its model space is copied first, and then its
 * paper-space layouts are copied with the same offset. WarningDialogueAcad.WarningResultNumber
 * steers the layout step: 3 stops after the model space, 2 keeps layout names unless autorun is
 * set, and 1 or autorun copies only the first paper-space layout.
 */
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using LanvoRo.Lib;
using LanvoRo.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Point2d = Autodesk.AutoCAD.Geometry.Point2d;

namespace LanvoRo.Services
{
    public class SheetsImportService
    {
        private readonly CopyLayoutService _copyLayoutService;
        private readonly CopyModelSpaceService _copyModelSpaceService;

        public SheetsImportService()
        {
            _copyModelSpaceService = new CopyModelSpaceService();


            _copyLayoutService = new CopyLayoutService();
        }


        public void ImportSheets(string dwgFile, bool autorun, ref Point2d maxP)
        {
            // A side database with no default drawing and no document, read from the file below.
            using var importDb = new Database(false, true);
            importDb.CloseInput(true);
            importDb.ReadDwgFile(dwgFile, FileShare.ReadWrite, true, string.Empty);
            _copyModelSpaceService.Copy(importDb, ref maxP, out var move,
                out var isEmptyModelSpace);
            if (WarningDialogueAcad.WarningResultNumber == 3)
                return;
            using (var importLayoutDict = importDb.LayoutDictionaryId.OpenAs<DBDictionary>())
            {
                foreach (var entry in importLayoutDict)
                {
                    using var importLayout = entry.Value.OpenAs<Layout>();
                    if (importLayout.ModelType) continue;
                    // Default layout name is the file name without its extension, so "Plan.dwg"
                    // gives "Plan".
                    var newName = Path.GetFileNameWithoutExtension(dwgFile);
                    if (!autorun && WarningDialogueAcad.WarningResultNumber == 2)
                        newName = importLayout.LayoutName;
                    _copyLayoutService.Copy(importLayout, newName, move,
                        isEmptyModelSpace);
                    // The break comes after the first copied layout, so autorun brings in a single
                    // layout named after the file.
                    if (autorun || WarningDialogueAcad.WarningResultNumber == 1) break;
                }
            }
        }
    }
}
