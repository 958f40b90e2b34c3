// Stand-in for the AutoCAD .NET API (host not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.AutoCAD.Windows.Data;

/// <summary>The hatch patterns the host knows: those defined in the pattern files (*.pat) of its folder.</summary>
public class HatchPatterns
{
    public static HatchPatterns Instance { get; } = new();

    /// <summary>Pattern names in file order; a pattern starts with a line "*NAME, description".</summary>
    public IEnumerable<string> AllPatterns =>
        Directory.EnumerateFiles(AppContext.BaseDirectory, "*.pat")
            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
            .SelectMany(File.ReadLines)
            .Where(line => line.StartsWith('*'))
            .Select(line => line[1..].Split(',')[0].Trim().ToUpperInvariant())
            .Where(name => name.Length > 0)
            .Distinct()
            .ToList();
}
