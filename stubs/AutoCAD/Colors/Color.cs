// Stand-in for the AutoCAD .NET API (host not available here).
using System;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Colors;

public enum ColorMethod
{
    ByLayer,
    ByBlock,
    ByAci,
}

/// <summary>An AutoCAD colour index (1-255), or "by layer" (index 256) or "by block" (index 0).</summary>
public sealed class Color
{
    private readonly ColorMethod _method;
    private readonly short _index;

    private Color(ColorMethod method, short index)
    {
        _method = method;
        _index = index;
    }

    public short ColorIndex => _index;

    public bool IsByLayer => _method == ColorMethod.ByLayer;

    public bool IsByBlock => _method == ColorMethod.ByBlock;

    public bool IsByAci => _method == ColorMethod.ByAci;

    /// <summary>
    /// The colour as red, green and blue: 1-9 are the basic colours, 10-249 go round the hue circle in
    /// steps of 15 degrees (ten shades each), 250-255 are greys; by layer and by block show white.
    /// </summary>
    public System.Drawing.Color ColorValue
    {
        get
        {
            int i = IsByAci ? _index : 7;
            if (i < 10) return Basic[i];
            if (i >= 250) return Gray((int)Math.Round(51 + (i - 250) * 40.8));
            var hue = (i / 10 - 1) * 15.0;
            var shade = i % 10;
            var value = 1.0 - shade / 2 * 0.2;
            var saturation = shade % 2 == 0 ? 1.0 : 0.5;
            var f = (Func<double, int>)(n =>
            {
                var k = (n + hue / 60) % 6;
                return (int)Math.Round(255 * value * (1 - saturation * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1))));
            });
            return System.Drawing.Color.FromArgb(f(5), f(3), f(1));
        }
    }

    private static readonly System.Drawing.Color[] Basic =
    {
        Gray(0), System.Drawing.Color.FromArgb(255, 0, 0), System.Drawing.Color.FromArgb(255, 255, 0),
        System.Drawing.Color.FromArgb(0, 255, 0), System.Drawing.Color.FromArgb(0, 255, 255), System.Drawing.Color.FromArgb(0, 0, 255),
        System.Drawing.Color.FromArgb(255, 0, 255), Gray(255), Gray(128), Gray(192),
    };

    private static System.Drawing.Color Gray(int v) => System.Drawing.Color.FromArgb(v, v, v);

    public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
    {
        if (colorMethod == ColorMethod.ByLayer || colorIndex == 256) return new Color(ColorMethod.ByLayer, 256);
        if (colorMethod == ColorMethod.ByBlock || colorIndex == 0) return new Color(ColorMethod.ByBlock, 0);
        if (colorIndex < 1 || colorIndex > 255) throw Errors.New(ErrorStatus.InvalidInput, $"colour index {colorIndex}");
        return new Color(ColorMethod.ByAci, colorIndex);
    }
}
