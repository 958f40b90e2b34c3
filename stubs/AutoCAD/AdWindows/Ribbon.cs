// Stand-in for the AutoCAD .NET API (host not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows;

/// <summary>The application's ribbon; the host has one from the start.</summary>
public static class ComponentManager
{
    public static RibbonControl Ribbon { get; } = new();
}

public class RibbonControl
{
    public RibbonCollection<RibbonTab> Tabs { get; } = new();

    public RibbonTab? FindTab(string id) => Tabs.FirstOrDefault(t => t.Id == id);
}

/// <summary>Ordered list of ribbon tabs, panels or items.</summary>
public class RibbonCollection<T> : IEnumerable<T>
{
    private readonly List<T> _items = new();

    /// <summary>Appends the item and returns its index.</summary>
    public int Add(T item)
    {
        _items.Add(item);
        return _items.Count - 1;
    }

    public bool Remove(T item) => _items.Remove(item);

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class RibbonTab
{
    public string? Title { get; set; }
    public string? Id { get; set; }
    public RibbonCollection<RibbonPanel> Panels { get; } = new();
}

public class RibbonPanel
{
    public RibbonPanelSource? Source { get; set; }
}

public class RibbonPanelSource
{
    public string? Title { get; set; }
    public RibbonItem? DialogLauncher { get; set; }
    public RibbonCollection<RibbonItem> Items { get; } = new();
}

public enum RibbonItemSize
{
    Large
}

public class RibbonItem
{
    public string? Name { get; set; }
    public string? Text { get; set; }
    public bool ShowText { get; set; }
    public string? Description { get; set; }
    public RibbonItemSize Size { get; set; }
    public bool AllowInStatusBar { get; set; }
    public ImageSource? LargeImage { get; set; }
    public Uri? HelpSource { get; set; }
}

public class RibbonButton : RibbonItem
{
    public Orientation Orientation { get; set; }
    public ICommand? CommandHandler { get; set; }
}
