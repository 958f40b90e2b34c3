using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvoRo.Tests;

/// <summary>
/// Stand-in drawings for the tests: each test opens its own as the active document, as AutoCAD
/// would before running a command.
/// </summary>
internal static class Drawing
{
    /// <summary>
    /// The add-in keeps its settings under Documents; the tests give it a folder of their own.
    /// </summary>
    [ModuleInitializer]
    internal static void UseOwnDocumentsFolder()
    {
        var home = Path.Combine(Path.GetTempPath(), "LanvoRo.Tests");
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("HOME", home);
    }

    /// <summary>A new default drawing (layer "0", Model and "Layout1"), opened as the active document.</summary>
    public static Database Open()
    {
        return Application.DocumentManager.Add(new Database(true, true)).Database;
    }

    /// <summary>Opens a drawing file of the tests' Drawings folder as the active document.</summary>
    public static Database Open(string fileName)
    {
        return Application.DocumentManager.Open(Path.Combine(AppContext.BaseDirectory, "Drawings", fileName)).Database;
    }

    public static T Append<T>(this Database db, ObjectId spaceId, T entity) where T : Entity
    {
        using var tr = db.TransactionManager.StartTransaction();
        var space = (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForWrite);
        space.AppendEntity(entity);
        tr.AddNewlyCreatedDBObject(entity, true);
        tr.Commit();
        return entity;
    }

    public static T AppendToModel<T>(this Database db, T entity) where T : Entity =>
        db.Append(SymbolUtilityServices.GetBlockModelSpaceId(db), entity);

    public static Layout Layout(this Database db, string name)
    {
        var layouts = (DBDictionary)db.LayoutDictionaryId.GetObject(OpenMode.ForRead);
        return (Layout)layouts.GetAt(name).GetObject(OpenMode.ForWrite);
    }

    public static T AppendToLayout<T>(this Database db, string layoutName, T entity) where T : Entity =>
        db.Append(db.Layout(layoutName).BlockTableRecordId, entity);

    public static LayerTableRecord AddLayer(this Database db, string name)
    {
        using var tr = db.TransactionManager.StartTransaction();
        var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
        var layer = new LayerTableRecord { Name = name };
        layers.Add(layer);
        tr.AddNewlyCreatedDBObject(layer, true);
        tr.Commit();
        return layer;
    }

    /// <summary>The entities of a block (model space, a layout's paper space or a definition).</summary>
    public static List<Entity> Entities(this Database db, ObjectId blockId) =>
        ((BlockTableRecord)blockId.GetObject(OpenMode.ForRead)).Cast<ObjectId>()
        .Select(id => (Entity)id.GetObject(OpenMode.ForRead)).ToList();

    public static List<Entity> ModelEntities(this Database db) =>
        db.Entities(SymbolUtilityServices.GetBlockModelSpaceId(db));

    public static List<Entity> LayoutEntities(this Database db, string layoutName) =>
        db.Entities(db.Layout(layoutName).BlockTableRecordId);
}
