/*
 * Reads a DWG file into a separate database, copies its model space into the current drawing, then
 * copies its paper-space layouts. A static warning result decides whether layouts are copied, how
 * they are named and how many.
 */
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using RvtSheetsToDWG.Lib;
using RvtSheetsToDWG.Windows;
using CopyLayoutService = LanvoRo.Services.CopyLayoutService;
using static LanvoRo.Lib.ObjectIdExtensions;

namespace RvtSheetsToDWG.Services;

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
        using var database = new Database(false, true);
        database.CloseInput(true);
        database.ReadDwgFile(dwgFile, FileShare.ReadWrite, true, string.Empty);
        // The returned offset and empty-model-space flag are reused for every layout copied below.
        _copyModelSpaceService.Copy(database, ref maxP, out var offset, out var isEmptyModelSpace);
        // A result of 3 stops after model space, copying no layouts.
        if (WarningDialogueAcad.WarningResultNumber == 3) return;
        using var dbDictionary = database.LayoutDictionaryId.OpenAs<DBDictionary>();
        foreach (var entry in dbDictionary)
        {
            using var layout = entry.Value.OpenAs<Layout>();
            if (layout.ModelType) continue;
            var newName = Path.GetFileNameWithoutExtension(dwgFile);
            // Layouts take the file name by default and keep their own name only when not in
            // autorun and the result is 2.
            if (!autorun && WarningDialogueAcad.WarningResultNumber == 2) newName = layout.LayoutName;
            _copyLayoutService.Copy(layout, newName, offset, isEmptyModelSpace);
            // Under autorun or result 1, only the first paper layout in dictionary order is
            // copied.
            if (autorun || WarningDialogueAcad.WarningResultNumber == 1) break;
        }
    }
}
