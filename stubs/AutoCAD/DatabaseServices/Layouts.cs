// Stand-in for the AutoCAD .NET API (host not available here): dictionaries, layouts and plot settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices;

/// <summary>Named entries (case-insensitive keys) in the order they were added.</summary>
public sealed class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
{
    internal List<string> Keys = new();
    internal List<ObjectId> Values = new();

    public int Count => Keys.Count;

    public bool Contains(string entryName) => IndexOf(entryName) >= 0;

    public ObjectId GetAt(string entryName)
    {
        var i = IndexOf(entryName);
        return i >= 0 ? Values[i] : throw Errors.New(ErrorStatus.KeyNotFound, entryName);
    }

    public IEnumerator<DBDictionaryEntry> GetEnumerator() =>
        Values.Select(value => new DBDictionaryEntry(value)).ToList().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal override string DxfName => "DICTIONARY";

    internal int IndexOf(string key) => Keys.FindIndex(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));

    internal void Add(string key, DBObject value)
    {
        Db!.AddObject(value, Id);
        Keys.Add(key);
        Values.Add(value.Id);
    }

    internal void Remove(string key)
    {
        var i = IndexOf(key);
        Keys.RemoveAt(i);
        Values.RemoveAt(i);
    }
}

public readonly struct DBDictionaryEntry
{
    public DBDictionaryEntry(ObjectId value)
    {
        Value = value;
    }

    public ObjectId Value { get; }
}

/// <summary>How a layout plots. Set through PlotSettingsValidator; sizes follow the chosen media and paper units.</summary>
public class PlotSettings : DBObject
{
    internal bool IsModel;
    internal string Device = PlotCatalog.Devices[0];
    internal string Media = PlotCatalog.Sheets[0].Name;
    internal PlotPaperUnit Units = PlotPaperUnit.Millimeters;
    internal PlotRotation Rotation;
    internal PlotType Type = PlotType.Layout;
    internal bool Centered;
    internal bool StandardScale = true;
    internal StdScaleType ScaleType = StdScaleType.StdScale1To1;
    internal bool ZoomToPaper;

    public PlotSettings(bool modelType)
    {
        IsModel = modelType;
        if (modelType) Type = PlotType.Extents;
    }

    public bool ModelType => IsModel;

    public string PlotConfigurationName => Device;

    public string CanonicalMediaName => Media;

    public PlotRotation PlotRotation => Rotation;

    public PlotType PlotType => Type;

    public bool PlotCentered => Centered;

    public StdScaleType StdScaleType => ScaleType;

    /// <summary>The media's width and height, in the plot paper units.</summary>
    public Point2d PlotPaperSize
    {
        get
        {
            var sheet = PlotCatalog.Find(Media);
            return sheet == null ? Point2d.Origin : new Point2d(InUnits(sheet.Width), InUnits(sheet.Height));
        }
    }

    /// <summary>The unprintable border: MinPoint = (left, bottom), MaxPoint = (right, top), in the plot paper units.</summary>
    public Extents2d PlotPaperMargins
    {
        get
        {
            var m = InUnits(PlotCatalog.Find(Media)?.Margin ?? 0);
            return new Extents2d(new Point2d(m, m), new Point2d(m, m));
        }
    }

    /// <summary>Takes over another object's plot settings (device, media, units, scale...), in any database.</summary>
    public void CopyFrom(PlotSettings source)
    {
        Device = source.Device;
        Media = source.Media;
        Units = source.Units;
        Rotation = source.Rotation;
        Type = source.Type;
        Centered = source.Centered;
        StandardScale = source.StandardScale;
        ScaleType = source.ScaleType;
        ZoomToPaper = source.ZoomToPaper;
    }

    internal override string DxfName => "PLOTSETTINGS";

    /// <summary>The paper as laid out on the layout (turned by a 90 or 270 degree rotation), in millimetres.</summary>
    internal Point2d PaperOnLayout()
    {
        var sheet = PlotCatalog.Find(Media);
        if (sheet == null) return Point2d.Origin;
        var turned = Rotation is PlotRotation.Degrees090 or PlotRotation.Degrees270;
        return turned ? new Point2d(sheet.Height, sheet.Width) : new Point2d(sheet.Width, sheet.Height);
    }

    private double InUnits(double millimetres) => Units == PlotPaperUnit.Inches ? millimetres / 25.4 : millimetres;
}

/// <summary>A tab of the drawing: "Model" or a paper layout, each with its own block of entities.</summary>
public sealed class Layout : PlotSettings
{
    internal string Name = "";
    internal ObjectId BlockId;
    internal int Tab;

    internal Layout(bool modelType) : base(modelType) { }

    public string LayoutName => Name;

    public ObjectId BlockTableRecordId => BlockId;

    /// <summary>The viewports on the layout, its overall (paper) viewport first.</summary>
    public ObjectIdCollection GetViewports() =>
        new((BlockId.Target as BlockTableRecord)?.Entities().OfType<Viewport>().Select(v => v.Id) ?? Enumerable.Empty<ObjectId>());

    internal override string DxfName => "LAYOUT";

    internal override void CheckErase() =>
        throw Errors.New(ErrorStatus.CannotBeErasedByCaller, "layouts are deleted through LayoutManager");

    internal override void VisitIds(Func<ObjectId, ObjectId> visit) => BlockId = visit(BlockId);
}

/// <summary>Creates, deletes and switches the layouts of the working database.</summary>
public sealed class LayoutManager
{
    private readonly Database? _db;

    internal LayoutManager(Database? db) => _db = db;

    public static LayoutManager Current => new(HostApplicationServices.WorkingDatabase);

    private Database Db => _db ?? throw Errors.New(ErrorStatus.NoDatabase);

    /// <summary>The active layout's name; setting it switches to that layout ("Model" turns TileMode on).</summary>
    public string CurrentLayout
    {
        get => Db.CurrentLayoutName;
        set => Db.SetCurrentLayout(FindLayout(value).Name);
    }

    public bool LayoutExists(string name) => Db.LayoutDictionaryObject.Contains(name);

    /// <summary>The layout's id, or the null id when there is no such layout.</summary>
    public ObjectId GetLayoutId(string name) => LayoutExists(name) ? Db.LayoutDictionaryObject.GetAt(name) : ObjectId.Null;

    /// <summary>Adds a paper layout (last tab) with its block and overall viewport.</summary>
    public ObjectId CreateLayout(string newName) => Db.CreateLayout(newName, false);

    public void DeleteLayout(string delName) => Db.DeleteLayout(FindLayout(delName));

    private Layout FindLayout(string name) =>
        GetLayoutId(name).Target as Layout ?? throw Errors.New(ErrorStatus.KeyNotFound, "layout " + name);
}

/// <summary>Sets plot settings, checking devices and media against the plotters the stand-in knows (PlotCatalog).</summary>
public sealed class PlotSettingsValidator
{
    private PlotSettingsValidator() { }

    public static PlotSettingsValidator Current { get; } = new();

    public StringCollection GetPlotDeviceList()
    {
        var list = new StringCollection();
        list.AddRange(PlotCatalog.Devices);
        return list;
    }

    public StringCollection GetCanonicalMediaNameList(PlotSettings plotSet)
    {
        var list = new StringCollection();
        list.AddRange(PlotCatalog.Sheets.Select(s => s.Name).ToArray());
        return list;
    }

    public string GetLocaleMediaName(PlotSettings plotSet, string canonicalName) =>
        (PlotCatalog.Find(canonicalName) ?? throw Errors.New(ErrorStatus.InvalidInput, "media " + canonicalName)).LocaleName;

    public string GetLocaleMediaName(PlotSettings plotSet, int index) =>
        index >= 0 && index < PlotCatalog.Sheets.Count
            ? PlotCatalog.Sheets[index].LocaleName
            : throw Errors.New(ErrorStatus.InvalidInput, "media index " + index);

    /// <summary>Chooses the device, and the media when given; without one a media the device lacks becomes its first.</summary>
    public void SetPlotConfigurationName(PlotSettings plotSet, string plotDeviceName, string? mediaName)
    {
        plotSet.Device = PlotCatalog.Devices.FirstOrDefault(d => string.Equals(d, plotDeviceName, StringComparison.OrdinalIgnoreCase))
                         ?? throw Errors.New(ErrorStatus.InvalidInput, "plot device " + plotDeviceName);
        if (mediaName != null) SetCanonicalMediaName(plotSet, mediaName);
        else if (PlotCatalog.Find(plotSet.Media) == null) plotSet.Media = PlotCatalog.Sheets[0].Name;
    }

    public void SetCanonicalMediaName(PlotSettings plotSet, string mediaName)
    {
        plotSet.Media = (PlotCatalog.Find(mediaName) ?? throw Errors.New(ErrorStatus.InvalidInput, "media " + mediaName)).Name;
    }

    public void SetPlotType(PlotSettings plotSet, PlotType plotType) => plotSet.Type = plotType;

    public void SetUseStandardScale(PlotSettings plotSet, bool useStandard) => plotSet.StandardScale = useStandard;

    public void SetPlotCentered(PlotSettings plotSet, bool isCentered) => plotSet.Centered = isCentered;

    public void SetStdScaleType(PlotSettings plotSet, StdScaleType scaleType) => plotSet.ScaleType = scaleType;

    public void SetZoomToPaperOnUpdate(PlotSettings plotSet, bool doZoom) => plotSet.ZoomToPaper = doZoom;

    public void SetPlotPaperUnits(PlotSettings plotSet, PlotPaperUnit paperUnits) => plotSet.Units = paperUnits;

    public void SetPlotRotation(PlotSettings plotSet, PlotRotation rotationType) => plotSet.Rotation = rotationType;

    /// <summary>Re-reads the device's lists; here it only checks that the device is still known.</summary>
    public void RefreshLists(PlotSettings plotSet)
    {
        if (!PlotCatalog.Devices.Contains(plotSet.Device)) throw Errors.New(ErrorStatus.InvalidInput, "plot device " + plotSet.Device);
    }
}

/// <summary>
/// The plot devices the stand-in knows and the paper sizes each offers (all offer the same): ISO A4-A0 and
/// ANSI A-E, landscape and portrait, full bleed (no margin) or with a margin.
/// </summary>
internal static class PlotCatalog
{
    internal sealed record Sheet(string Name, string LocaleName, double Width, double Height, double Margin);

    internal static readonly string[] Devices = { "None", "DWG To PDF.pc3", "DWF6 ePlot.pc3" };

    internal static readonly IReadOnlyList<Sheet> Sheets = BuildSheets();

    internal static Sheet? Find(string name) => Sheets.FirstOrDefault(s => s.Name == name);

    private static List<Sheet> BuildSheets()
    {
        var sheets = new List<Sheet>();

        void Add(string series, string size, double width, double height, double margin, string unit, double mmPerUnit)
        {
            foreach (var (w, h) in new[] { (width, height), (height, width) })
            {
                var name = string.Create(CultureInfo.InvariantCulture, $"{series}_{size}_({w / mmPerUnit:0.00}_x_{h / mmPerUnit:0.00}_{unit})");
                sheets.Add(new Sheet(name, name.Replace('_', ' '), w, h, margin));
            }
        }

        foreach (var (size, w, h) in new[] { ("A4", 297.0, 210.0), ("A3", 420.0, 297.0), ("A2", 594.0, 420.0), ("A1", 841.0, 594.0), ("A0", 1189.0, 841.0) })
        {
            Add("ISO_full_bleed", size, w, h, 0, "MM", 1);
            Add("ISO", size, w, h, 5, "MM", 1);
        }
        foreach (var (size, w, h) in new[] { ("A", 11.0, 8.5), ("B", 17.0, 11.0), ("C", 22.0, 17.0), ("D", 34.0, 22.0), ("E", 44.0, 34.0) })
        {
            Add("ANSI_full_bleed", size, w * 25.4, h * 25.4, 0, "Inches", 25.4);
            Add("ANSI", size, w * 25.4, h * 25.4, 6.35, "Inches", 25.4);
        }
        return sheets;
    }
}
