// Stand-in for the AutoCAD .NET API (host not available here).
namespace Autodesk.AutoCAD.GraphicsInterface;

/// <summary>The add-in only imports this namespace; this type makes it exist.</summary>
public abstract class Drawable
{
}
