/*
 * Wraps an AutoCAD layer record, keeping its color index and name as read at construction, plus a
 * shorter derived name.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace LanvoRo;

public class LayerInfo(LayerTableRecord layer)
{
    public LayerTableRecord Layer { get; } = layer;
    public short ColorIndex { get; } = layer.Color.ColorIndex;
    public string FullName { get; } = layer.Name;
    public string UniqLayerName { get; } = GetUniqName(layer.Name);

    private static string GetUniqName(string fullName)
    {
        var uniqLayerName = string.Empty;
        var arr = fullName.Split('$');
        // Skips the first two '$' segments and joins the rest with no separator, e.g. "A$B$C$D"
        // gives "CD"; fewer than three segments give an empty string.
        for (var i = 2; i < arr.Length; i++)
        {
            uniqLayerName += arr[i];
        }

        return uniqLayerName;
    }
}
