// Stand-in for the AutoCAD .NET API (host not available here).
using System;

namespace Autodesk.AutoCAD.Windows;

/// <summary>A window of the host application, known by its native handle.</summary>
public class Window
{
    public Window(IntPtr handle) => Handle = handle;

    public IntPtr Handle { get; }
}
