// Stand-in for the AutoCAD .NET API (host not available here): entities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices;

public abstract class Entity : DBObject
{
    private ObjectId _layerId;
    private Color _color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
    private bool _visible = true;

    public ObjectId LayerId
    {
        get => _layerId;
        set => _layerId = value;
    }

    public string Layer
    {
        get => (_layerId.Target as LayerTableRecord)?.Name ?? "";
        set
        {
            var db = Db ?? HostApplicationServices.WorkingDatabase ?? throw Errors.New(ErrorStatus.NoDatabase);
            _layerId = db.LayerTableObject.Find(value)?.Id ?? throw Errors.New(ErrorStatus.KeyNotFound, value);
        }
    }

    /// <summary>
    /// doSubents is ignored here, so only this entity's own layer changes. In AutoCAD, passing true
    /// also puts the entity's subentities on the new layer.
    /// </summary>
    public void SetLayerId(ObjectId newValue, bool doSubents) => _layerId = newValue;

    public Color Color
    {
        get => _color;
        set => _color = value ?? throw new ArgumentNullException(nameof(value));
    }

    public short ColorIndex
    {
        get => _color.ColorIndex;
        set => _color = Color.FromColorIndex(ColorMethod.ByAci, value);
    }

    public bool Visible
    {
        get => _visible;
        set => _visible = value;
    }

    public Extents3d GeometricExtents => Bounds() ?? throw Errors.New(ErrorStatus.InvalidExtents);

    public abstract void TransformBy(Matrix3d transform);

    /// <summary>The entity's extents, or null when it has no geometry.</summary>
    internal abstract Extents3d? Bounds();

    internal bool OnLockedLayer => _layerId.Target is LayerTableRecord { IsLocked: true };

    /// <summary>Fills what a new entity leaves unset when it is appended to a database.</summary>
    internal virtual void SetDefaults(Database db)
    {
        if (_layerId.IsNull) _layerId = db.Clayer;
    }

    internal override void VisitIds(Func<ObjectId, ObjectId> visit) => _layerId = visit(_layerId);

    internal static Extents3d Box(params Point3d[] points)
    {
        var ext = Extents3d.Empty;
        foreach (var p in points) ext.AddPoint(p);
        return ext;
    }
}

public class BlockReference : Entity
{
    [ThreadStatic] private static int _depth;
    private ObjectId _blockId;
    private Matrix3d _placement;

    public BlockReference(Point3d position, ObjectId blockTableRecord)
    {
        _blockId = blockTableRecord;
        _placement = Matrix3d.Displacement(position - Point3d.Origin);
    }

    public ObjectId BlockTableRecord
    {
        get => _blockId;
        set => _blockId = value;
    }

    public string Name => Definition?.Name ?? "";

    public Point3d Position
    {
        get => Point3d.Origin.TransformBy(_placement);
        set => _placement = Matrix3d.Displacement(value - Position) * _placement;
    }

    /// <summary>Maps the block definition's coordinates to those of the owner space.</summary>
    public Matrix3d BlockTransform =>
        _placement * Matrix3d.Displacement(Point3d.Origin - (Definition?.Origin ?? Point3d.Origin));

    internal override string DxfName => "INSERT";

    private BlockTableRecord? Definition => _blockId.Target as BlockTableRecord;

    public override void TransformBy(Matrix3d transform) => _placement = transform * _placement;

    /// <summary>Adds copies of the definition's entities, placed as this reference shows them, to the owner space.</summary>
    public void ExplodeToOwnerSpace()
    {
        var owner = OwnerId.Target as BlockTableRecord ?? throw Errors.New(ErrorStatus.NotInDatabase);
        foreach (var entity in Exploded()) owner.AppendEntity(entity);
    }

    private List<Entity> Exploded()
    {
        var definition = Definition ?? throw Errors.New(ErrorStatus.NullObjectId, "block definition");
        var transform = BlockTransform;
        var copies = new List<Entity>();
        foreach (var entity in definition.Entities())
        {
            var copy = (Entity)entity.CopyForClone();
            copy.TransformBy(transform);
            copies.Add(copy);
        }
        return copies;
    }

    internal override Extents3d? Bounds()
    {
        var definition = Definition;
        if (definition == null || _depth > 16) return null;
        _depth++;
        try
        {
            Extents3d? result = null;
            var transform = BlockTransform;
            foreach (var entity in definition.Entities())
            {
                if (entity.Bounds() is not { } ext) continue;
                ext.TransformBy(transform);
                var sum = result ?? Extents3d.Empty;
                sum.AddExtents(ext);
                result = sum;
            }
            return result;
        }
        finally
        {
            _depth--;
        }
    }

    internal override void VisitIds(Func<ObjectId, ObjectId> visit)
    {
        base.VisitIds(visit);
        _blockId = visit(_blockId);
    }
}

/// <summary>A window on a layout (paper space) showing part of model space.</summary>
public class Viewport : Entity
{
    private Point3d _centerPoint;
    private double _width;
    private double _height;
    private Point2d _viewCenter;
    private double _viewHeight;
    private bool _on = true;
    private bool _locked;

    public Point3d CenterPoint
    {
        get => _centerPoint;
        set => _centerPoint = value;
    }

    public double Width
    {
        get => _width;
        set => _width = value;
    }

    /// <summary>Paper height; a viewport without a view height yet gets this one (scale 1).</summary>
    public double Height
    {
        get => _height;
        set
        {
            _height = value;
            if (_viewHeight == 0) _viewHeight = value;
        }
    }

    public Point2d ViewCenter
    {
        get => _viewCenter;
        set => _viewCenter = value;
    }

    public double ViewHeight
    {
        get => _viewHeight;
        set => _viewHeight = value;
    }

    /// <summary>Paper units per model unit (Height / ViewHeight).</summary>
    public double CustomScale => _viewHeight == 0 ? 1 : _height / _viewHeight;

    public bool On
    {
        get => _on;
        set => _on = value;
    }

    public bool Locked
    {
        get => _locked;
        set => _locked = value;
    }

    internal override string DxfName => "VIEWPORT";

    public override void TransformBy(Matrix3d transform)
    {
        var scale = transform.ScaleFactor;
        _centerPoint = _centerPoint.TransformBy(transform);
        _width *= scale;
        _height *= scale;
        _viewHeight *= scale;
    }

    internal override Extents3d? Bounds()
    {
        var half = new Vector3d(_width / 2, _height / 2, 0);
        return Box(_centerPoint - half, _centerPoint + half);
    }
}

/// <summary>A dimension, reduced to its style and text position.</summary>
public class Dimension : Entity
{
    private ObjectId _dimensionStyle;
    private Point3d _textPosition;

    public ObjectId DimensionStyle
    {
        get => _dimensionStyle;
        set => _dimensionStyle = value;
    }

    public string DimensionStyleName => (_dimensionStyle.Target as DimStyleTableRecord)?.Name ?? "";

    internal override string DxfName => "DIMENSION";

    /// <summary>
    /// Only the text position moves. AutoCAD's Dimension.TransformBy transforms every defining
    /// point of the dimension.
    /// </summary>
    public override void TransformBy(Matrix3d transform) => _textPosition = _textPosition.TransformBy(transform);

    /// <summary>
    /// The extents are a zero-size box at the text position. AutoCAD's extents for a dimension take
    /// in its lines, arrows and text.
    /// </summary>
    internal override Extents3d? Bounds() => Box(_textPosition);

    internal override void SetDefaults(Database db)
    {
        base.SetDefaults(db);
        if (_dimensionStyle.IsNull) _dimensionStyle = db.DimStyleTableObject.Find("Standard")?.Id ?? ObjectId.Null;
    }

    internal override void VisitIds(Func<ObjectId, ObjectId> visit)
    {
        base.VisitIds(visit);
        _dimensionStyle = visit(_dimensionStyle);
    }
}

/// <summary>Text sizes: a character is 0.6 of the text height wide, lines are 5/3 of it apart.</summary>
internal static class TextSize
{
    internal const double CharWidth = 0.6;
    internal const double LineSpacing = 5.0 / 3.0;
    private static readonly Regex Codes = new(@"\\[ACFHQTWacfhqtw][^;]*;|\\[LlOoKk]|[{}]");

    internal static string[] Lines(string contents) => Codes.Replace(contents, "").Replace("\\P", "\n").Split('\n');

    internal static Extents3d? TextBox(Point3d topLeft, double width, int lines, double height) =>
        width <= 0 ? null : Entity.Box(topLeft, topLeft + new Vector3d(width, -height - (lines - 1) * height * LineSpacing, 0));
}

/// <summary>Multi-line text; its location is its top-left corner.</summary>
public class MText : Entity
{
    private Point3d _location;
    private string _contents = "";
    private double _width;
    private double _textHeight = 2.5;
    private ObjectId _textStyleId;
    private bool _backgroundFill;

    public string Contents
    {
        get => _contents;
        set => _contents = value ?? "";
    }

    /// <summary>Wrapping width; 0 means no wrapping.</summary>
    public double Width
    {
        get => _width;
        set => _width = value;
    }

    public ObjectId TextStyleId
    {
        get => _textStyleId;
        set => _textStyleId = value;
    }

    public string TextStyleName => (_textStyleId.Target as TextStyleTableRecord)?.Name ?? "";

    public bool BackgroundFill
    {
        get => _backgroundFill;
        set => _backgroundFill = value;
    }

    /// <summary>Width of the widest (wrapped) line.</summary>
    internal double ActualWidth
    {
        get
        {
            var natural = TextSize.Lines(_contents).Max(l => l.Length) * _textHeight * TextSize.CharWidth;
            return _width > 0 ? Math.Min(_width, natural) : natural;
        }
    }

    private int LineCount => TextSize.Lines(_contents)
        .Sum(l => _width > 0 ? Math.Max(1, (int)Math.Ceiling(l.Length * _textHeight * TextSize.CharWidth / _width)) : 1);

    internal override string DxfName => "MTEXT";

    public override void TransformBy(Matrix3d transform)
    {
        var scale = transform.ScaleFactor;
        _location = _location.TransformBy(transform);
        _width *= scale;
        _textHeight *= scale;
    }

    internal override Extents3d? Bounds() => TextSize.TextBox(_location, ActualWidth, LineCount, _textHeight);

    internal override void SetDefaults(Database db)
    {
        base.SetDefaults(db);
        if (_textStyleId.IsNull) _textStyleId = db.TextStyleTableObject.Find("Standard")?.Id ?? ObjectId.Null;
    }

    internal override void VisitIds(Func<ObjectId, ObjectId> visit)
    {
        base.VisitIds(visit);
        _textStyleId = visit(_textStyleId);
    }
}

/// <summary>Single-line text; its position is its bottom-left corner.</summary>
public class DBText : Entity
{
    private Point3d _position;
    private string _textString = "";
    private double _height = 2.5;
    private ObjectId _textStyleId;

    public ObjectId TextStyleId
    {
        get => _textStyleId;
        set => _textStyleId = value;
    }

    public string TextStyleName => (_textStyleId.Target as TextStyleTableRecord)?.Name ?? "";

    internal override string DxfName => "TEXT";

    public override void TransformBy(Matrix3d transform)
    {
        // Only height and position change because this stub keeps no rotation. AutoCAD's
        // DBText.TransformBy also turns the text's rotation with the transform.
        _height *= transform.ScaleFactor;
        _position = _position.TransformBy(transform);
    }

    internal override Extents3d? Bounds() =>
        TextSize.TextBox(_position + new Vector3d(0, _height, 0), _textString.Length * _height * TextSize.CharWidth, 1, _height);

    internal override void SetDefaults(Database db)
    {
        base.SetDefaults(db);
        if (_textStyleId.IsNull) _textStyleId = db.TextStyleTableObject.Find("Standard")?.Id ?? ObjectId.Null;
    }

    internal override void VisitIds(Func<ObjectId, ObjectId> visit)
    {
        base.VisitIds(visit);
        _textStyleId = visit(_textStyleId);
    }
}

/// <summary>A hatch, reduced to its pattern (it keeps no boundary, so it has no extents).</summary>
public class Hatch : Entity
{
    private string _patternName = "SOLID";
    private HatchPatternType _patternType = HatchPatternType.PreDefined;
    private double _patternScale = 1;

    public string PatternName => _patternName;

    public HatchPatternType PatternType => _patternType;

    public double PatternScale
    {
        get => _patternScale;
        set => _patternScale = value > 0 ? value : throw Errors.New(ErrorStatus.InvalidInput, "pattern scale");
    }

    internal override string DxfName => "HATCH";

    public void SetHatchPattern(HatchPatternType patType, string patName)
    {
        if (string.IsNullOrEmpty(patName)) throw Errors.New(ErrorStatus.InvalidInput, "pattern name");
        _patternType = patType;
        _patternName = patName;
    }

    public override void TransformBy(Matrix3d transform) { }

    /// <summary>
    /// Because this returns null, GeometricExtents on a hatch always throws InvalidExtents here. A
    /// hatch in AutoCAD reports the extents of its boundary.
    /// </summary>
    internal override Extents3d? Bounds() => null;
}

/// <summary>A raster image: the picture's lower-left corner and its width (Xaxis) and height (Yaxis) vectors.</summary>
public class RasterImage : Entity
{
    private ObjectId _imageDefId;
    private CoordinateSystem3d _orientation = new(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

    public ObjectId ImageDefId
    {
        get => _imageDefId;
        set => _imageDefId = value;
    }

    internal override string DxfName => "IMAGE";

    public override void TransformBy(Matrix3d transform) => _orientation = new CoordinateSystem3d(
        _orientation.Origin.TransformBy(transform), _orientation.Xaxis.TransformBy(transform), _orientation.Yaxis.TransformBy(transform));

    internal override Extents3d? Bounds()
    {
        var (o, u, v) = _orientation;
        return Box(o, o + u, o + v, o + u + v);
    }

    internal override void VisitIds(Func<ObjectId, ObjectId> visit)
    {
        base.VisitIds(visit);
        _imageDefId = visit(_imageDefId);
    }
}

/// <summary>The picture file a raster image shows.</summary>
public class RasterImageDef : DBObject
{
    private string _sourceFileName = "";
    private string _activeFileName = "";

    public string SourceFileName
    {
        get => _sourceFileName;
        set => _sourceFileName = value ?? "";
    }

    public string ActiveFileName
    {
        get => _activeFileName;
        set => _activeFileName = value ?? "";
    }

    internal override string DxfName => "IMAGEDEF";
}

/// <summary>An embedded (OLE) picture: lower-left corner Location, size WcsWidth x WcsHeight; SourceFileName names the picture.</summary>
public class Ole2Frame : Entity
{
    private Point3d _location;
    private double _wcsWidth;
    private double _wcsHeight;
    private string _sourceFileName = "";

    public Point3d Location
    {
        get => _location;
        set => _location = value;
    }

    public double WcsWidth
    {
        get => _wcsWidth;
        set => _wcsWidth = value;
    }

    public double WcsHeight
    {
        get => _wcsHeight;
        set => _wcsHeight = value;
    }

    public string SourceFileName
    {
        get => _sourceFileName;
        set => _sourceFileName = value ?? "";
    }

    internal override string DxfName => "OLE2FRAME";

    public override void TransformBy(Matrix3d transform)
    {
        var scale = transform.ScaleFactor;
        _location = _location.TransformBy(transform);
        _wcsWidth *= scale;
        _wcsHeight *= scale;
    }

    internal override Extents3d? Bounds() => Box(_location, _location + new Vector3d(_wcsWidth, _wcsHeight, 0));
}
