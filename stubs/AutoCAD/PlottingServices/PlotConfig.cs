// Stand-in for the AutoCAD .NET API (host not available here).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.PlottingServices;

/// <summary>The plot devices the stand-in knows (the same list PlotSettingsValidator offers).</summary>
public static class PlotConfigManager
{
    public static PlotConfigInfoCollection Devices => new(PlotCatalog.Devices.Select(d => new PlotConfigInfo(d)).ToList());
}

public sealed class PlotConfigInfoCollection : IEnumerable<PlotConfigInfo>
{
    private readonly List<PlotConfigInfo> _items;

    internal PlotConfigInfoCollection(List<PlotConfigInfo> items) => _items = items;

    public IEnumerator<PlotConfigInfo> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class PlotConfigInfo
{
    internal PlotConfigInfo(string deviceName) => DeviceName = deviceName;

    public string DeviceName { get; }
}
