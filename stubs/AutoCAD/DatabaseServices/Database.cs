// Stand-in for the AutoCAD .NET API (host not available here): the drawing database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices;

/// <summary>
/// An in-memory drawing: its objects by handle, the symbol tables, the layout dictionary and a few
/// header values. On disk it is the stand-in's own JSON form (see DrawingFile), not DWG.
/// </summary>
public sealed partial class Database : IDisposable
{
    internal readonly Dictionary<long, DBObject> Objects = new();
    internal DrawingHeader Header = new();

    /// <summary>buildDefaultDrawing: layer "0", "Standard" styles, Model and "Layout1"; otherwise empty until ReadDwgFile.</summary>
    public Database(bool buildDefaultDrawing, bool noDocument)
    {
        TransactionManager = new TransactionManager();
        if (buildDefaultDrawing) BuildDefaultDrawing();
    }

    public TransactionManager TransactionManager { get; }

    /// <summary>The file last read or saved; empty for a new drawing.</summary>
    public string Filename { get; internal set; } = "";

    public ObjectId BlockTableId => Header.BlockTable;

    public ObjectId LayerTableId => Header.LayerTable;

    public ObjectId DimStyleTableId => Header.DimStyleTable;

    public ObjectId TextStyleTableId => Header.TextStyleTable;

    public ObjectId LayoutDictionaryId => Header.Layouts;

    /// <summary>The current layer.</summary>
    public ObjectId Clayer
    {
        get => Header.Clayer;
        set => Header.Clayer = value.Db == this && value.Target is LayerTableRecord { IsErased: false }
            ? value
            : throw Errors.New(ErrorStatus.InvalidInput, "not a layer of this drawing");
    }

    /// <summary>True while the Model layout is current; turning it off returns to the last paper layout.</summary>
    public bool TileMode
    {
        get => CurrentLayoutObject?.IsModel ?? true;
        set
        {
            if (value == TileMode) return;
            var target = value ? Layouts().FirstOrDefault(l => l.IsModel) : PaperLayoutObject;
            if (target != null) SetCurrentLayout(target.Name);
        }
    }

    /// <summary>Model-space extents; with nothing drawn Extmin lies above Extmax.</summary>
    public Point3d Extmin => ModelExtents().MinPoint;

    public Point3d Extmax => ModelExtents().MaxPoint;

    /// <summary>Extents of the current (or last current) paper layout, its overall viewport left out.</summary>
    public Point3d Pextmin => PaperExtents().MinPoint;

    public Point3d Pextmax => PaperExtents().MaxPoint;

    public Point2d Limmin => Header.Limmin;

    public Point2d Limmax => Header.Limmax;

    public Point2d Plimmin => Header.Plimmin;

    public Point2d Plimmax => Header.Plimmax;

    public void ReadDwgFile(string fileName, FileShare shareOption, bool allowCPConversion, string? password) =>
        DrawingFile.Read(this, fileName);

    /// <summary>
    /// Like the overload above, this ignores its open mode, code-page flag and password, and reads
    /// JSON rather than DWG.
    /// </summary>
    public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string? password) =>
        DrawingFile.Read(this, fileName);

    /// <summary>Nothing to close: ReadDwgFile reads the whole file at once.</summary>
    public void CloseInput(bool closeFile) { }

    /// <summary>Writes the drawing (JSON); bBakAndRename first keeps an existing file as .bak.</summary>
    public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, SecurityParameters? security)
    {
        // The version and security arguments are ignored and the file written is JSON. AutoCAD's
        // SaveAs writes a DWG file of the requested DwgVersion and applies the security
        // parameters.
        if (bBakAndRename && File.Exists(fileName)) File.Copy(fileName, Path.ChangeExtension(fileName, ".bak"), true);
        DrawingFile.Write(this, fileName);
    }

    /// <summary>
    /// Does nothing here. In AutoCAD, disposing a Database releases the drawing it holds in memory.
    /// </summary>
    public void Dispose() { }

    internal DBObject? Find(long handle) => Objects.GetValueOrDefault(handle);

    internal T AddObject<T>(T obj, ObjectId owner) where T : DBObject
    {
        obj.Db = this;
        obj.Handle = Header.NextHandle++;
        obj.OwnerHandle = owner.Handle;
        Objects[obj.Handle] = obj;
        return obj;
    }

    internal BlockTable BlockTableObject => Get<BlockTable>(Header.BlockTable);

    internal LayerTable LayerTableObject => Get<LayerTable>(Header.LayerTable);

    internal DimStyleTable DimStyleTableObject => Get<DimStyleTable>(Header.DimStyleTable);

    internal TextStyleTable TextStyleTableObject => Get<TextStyleTable>(Header.TextStyleTable);

    internal DBDictionary LayoutDictionaryObject => Get<DBDictionary>(Header.Layouts);

    internal string CurrentLayoutName => CurrentLayoutObject?.Name ?? Header.CurrentLayout;

    internal BlockTableRecord ModelSpace => Get<BlockTableRecord>(BlockTableObject[BlockTableRecord.ModelSpace]);

    internal IEnumerable<Layout> Layouts() => LayoutDictionaryObject.Values.Select(id => id.Target).OfType<Layout>();

    private Layout? CurrentLayoutObject => LayoutByName(Header.CurrentLayout);

    private Layout? PaperLayoutObject =>
        LayoutByName(Header.PaperLayout) ?? Layouts().Where(l => !l.IsModel).OrderBy(l => l.Tab).FirstOrDefault();

    private Layout? LayoutByName(string name) =>
        Header.Layouts.IsNull || !LayoutDictionaryObject.Contains(name) ? null : LayoutDictionaryObject.GetAt(name).Target as Layout;

    private static T Get<T>(ObjectId id) where T : DBObject =>
        id.Target as T ?? throw Errors.New(ErrorStatus.NullObjectId, "the drawing has no " + typeof(T).Name);

    internal void SetCurrentLayout(string name)
    {
        Header.CurrentLayout = name;
        if (LayoutByName(name) is { IsModel: false }) Header.PaperLayout = name;
    }

    internal ObjectId CreateLayout(string name, bool model)
    {
        var dictionary = LayoutDictionaryObject;
        if (string.IsNullOrWhiteSpace(name)) throw Errors.New(ErrorStatus.InvalidInput, "empty layout name");
        if (dictionary.Contains(name)) throw Errors.New(ErrorStatus.DuplicateRecordName, name);
        var blocks = BlockTableObject;
        var block = new BlockTableRecord { Name = model ? BlockTableRecord.ModelSpace : PaperSpaceName(blocks) };
        blocks.Add(block);
        var tab = model ? 0 : Layouts().Where(l => !l.IsModel).Select(l => l.Tab).DefaultIfEmpty(0).Max() + 1;
        var layout = new Layout(model) { Name = name, BlockId = block.Id, Tab = tab };
        dictionary.Add(name, layout);
        block.LayoutId = layout.Id;
        if (!model)
        {
            var paper = layout.PaperOnLayout();
            block.AppendEntity(new Viewport
            {
                CenterPoint = new Point3d(paper.X / 2, paper.Y / 2, 0),
                Width = paper.X,
                Height = paper.Y,
                ViewCenter = new Point2d(paper.X / 2, paper.Y / 2),
            });
        }
        return layout.Id;
    }

    /// <summary>Removes a paper layout with its block; a drawing left without paper layouts gets a new "Layout1".</summary>
    internal void DeleteLayout(Layout layout)
    {
        if (layout.IsModel) throw Errors.New(ErrorStatus.InvalidInput, "the Model layout cannot be deleted");
        if (layout.BlockId.Target is BlockTableRecord block)
        {
            foreach (var entity in block.Entities().ToList()) entity.SetErased(true);
            block.SetErased(true);
        }
        LayoutDictionaryObject.Remove(layout.Name);
        layout.SetErased(true);
        var papers = Layouts().Where(l => !l.IsModel).OrderBy(l => l.Tab).ToList();
        for (var i = 0; i < papers.Count; i++) papers[i].Tab = i + 1;
        if (papers.Count == 0) CreateLayout("Layout1", false);
        if (LayoutByName(Header.CurrentLayout) == null) Header.CurrentLayout = Layouts().First(l => l.IsModel).Name;
        if (LayoutByName(Header.PaperLayout) == null) Header.PaperLayout = PaperLayoutObject?.Name ?? "";
    }

    private static string PaperSpaceName(BlockTable blocks)
    {
        if (!blocks.Has(BlockTableRecord.PaperSpace)) return BlockTableRecord.PaperSpace;
        for (var i = 0; ; i++)
            if (!blocks.Has(BlockTableRecord.PaperSpace + i)) return BlockTableRecord.PaperSpace + i;
    }

    private void BuildDefaultDrawing()
    {
        Header.BlockTable = AddObject(new BlockTable(), ObjectId.Null).Id;
        Header.LayerTable = AddObject(new LayerTable(), ObjectId.Null).Id;
        Header.DimStyleTable = AddObject(new DimStyleTable(), ObjectId.Null).Id;
        Header.TextStyleTable = AddObject(new TextStyleTable(), ObjectId.Null).Id;
        Header.Layouts = AddObject(new DBDictionary(), ObjectId.Null).Id;
        Header.Clayer = LayerTableObject.Add(new LayerTableRecord { Name = "0" });
        TextStyleTableObject.Add(new TextStyleTableRecord { Name = "Standard" });
        DimStyleTableObject.Add(new DimStyleTableRecord { Name = "Standard" });
        CreateLayout("Model", true);
        CreateLayout("Layout1", false);
        Header.CurrentLayout = "Model";
        Header.PaperLayout = "Layout1";
    }

    private Extents3d ModelExtents() => Header.BlockTable.IsNull ? Extents3d.Empty : SpaceExtents(ModelSpace, false);

    private Extents3d PaperExtents() =>
        Header.Layouts.IsNull || PaperLayoutObject?.BlockId.Target is not BlockTableRecord block
            ? Extents3d.Empty
            : SpaceExtents(block, true);

    private static Extents3d SpaceExtents(BlockTableRecord block, bool skipOverallViewport)
    {
        var extents = Extents3d.Empty;
        foreach (var entity in block.Entities())
        {
            if (skipOverallViewport && entity is Viewport)
            {
                skipOverallViewport = false;
                continue;
            }
            if (entity.Bounds() is { } bounds) extents.AddExtents(bounds);
        }
        return extents;
    }
}

/// <summary>The header values a drawing keeps (saved with it).</summary>
internal sealed class DrawingHeader
{
    internal long NextHandle = 1;
    internal ObjectId BlockTable;
    internal ObjectId LayerTable;
    internal ObjectId DimStyleTable;
    internal ObjectId TextStyleTable;
    internal ObjectId Layouts;
    internal ObjectId Clayer;
    internal string CurrentLayout = "Model";
    internal string PaperLayout = "";
    internal Point2d Limmin;
    internal Point2d Limmax = new(420, 297);
    internal Point2d Plimmin;
    internal Point2d Plimmax = new(420, 297);
}

public class HostApplicationServices
{
    public static HostApplicationServices Current { get; } = new();

    /// <summary>The drawing the API works on (set by the host when a document becomes active).</summary>
    public static Database WorkingDatabase { get; set; } = null!;

    /// <summary>Finds a file as given, beside the drawing, in the current folder or in the host's folder.</summary>
    public string FindFile(string fileName, Database database, FindFileHint hint)
    {
        if (Path.IsPathRooted(fileName) && File.Exists(fileName)) return fileName;
        // Only these three folders are searched, and the hint is ignored. AutoCAD's FindFile also
        // looks through the support file search path and uses the hint to decide where to look.
        var folders = new[] { Path.GetDirectoryName(database?.Filename), Environment.CurrentDirectory, AppContext.BaseDirectory };
        foreach (var folder in folders)
        {
            if (string.IsNullOrEmpty(folder)) continue;
            var path = Path.Combine(folder, fileName);
            if (File.Exists(path)) return Path.GetFullPath(path);
        }
        throw Errors.New(ErrorStatus.FileNotFound, fileName);
    }
}
