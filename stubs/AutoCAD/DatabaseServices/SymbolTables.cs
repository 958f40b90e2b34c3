// Stand-in for the AutoCAD .NET API (host not available here): symbol tables and their records.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices;

/// <summary>A table of named records (names compare case-insensitively); enumerates the ids of the records not erased.</summary>
public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
{
    internal List<ObjectId> Records = new();

    public ObjectId this[string key] => Find(key)?.Id ?? throw Errors.New(ErrorStatus.KeyNotFound, key);

    public bool Has(string key) => Find(key) != null;

    public bool Has(ObjectId id) => Records.Contains(id) && !id.IsErased;

    public ObjectId Add(SymbolTableRecord value)
    {
        if (Db == null) throw Errors.New(ErrorStatus.NotInDatabase);
        if (value.Db != null) throw Errors.New(ErrorStatus.AlreadyInDb, value.Name);
        if (value.GetType() != RecordType) throw Errors.New(ErrorStatus.WrongObjectType, value.GetType().Name);
        if (string.IsNullOrEmpty(value.Name)) throw Errors.New(ErrorStatus.InvalidInput, "empty name");
        if (Has(value.Name)) throw Errors.New(ErrorStatus.DuplicateRecordName, value.Name);
        Db.AddObject(value, Id);
        Records.Add(value.Id);
        return value.Id;
    }

    public IEnumerator<ObjectId> GetEnumerator() => Live().Select(r => r.Id).ToList().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal abstract Type RecordType { get; }

    internal override string DxfName => "TABLE";

    internal IEnumerable<SymbolTableRecord> Live() =>
        Records.Select(id => id.Target).OfType<SymbolTableRecord>().Where(r => !r.IsErased);

    internal SymbolTableRecord? Find(string name) =>
        Live().FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
}

public sealed class LayerTable : SymbolTable
{
    internal override Type RecordType => typeof(LayerTableRecord);
}

public sealed class BlockTable : SymbolTable
{
    internal override Type RecordType => typeof(BlockTableRecord);
}

public sealed class DimStyleTable : SymbolTable
{
    internal override Type RecordType => typeof(DimStyleTableRecord);
}

public sealed class TextStyleTable : SymbolTable
{
    internal override Type RecordType => typeof(TextStyleTableRecord);
}

public abstract class SymbolTableRecord : DBObject
{
    internal string RecordName = "";

    /// <summary>The record's name, unique in its table; records the drawing needs (layer "0", layout blocks) keep theirs.</summary>
    public string Name
    {
        get => RecordName;
        set
        {
            if (string.IsNullOrEmpty(value)) throw Errors.New(ErrorStatus.InvalidInput, "empty name");
            if (value == RecordName) return;
            if (Db != null && KeepsName) throw Errors.New(ErrorStatus.InvalidInput, $"{RecordName} cannot be renamed");
            if (OwnerId.Target is SymbolTable table && table.Find(value) is { } other && other != this)
                throw Errors.New(ErrorStatus.DuplicateRecordName, value);
            RecordName = value;
        }
    }

    /// <summary>True for records that are never renamed, erased by callers, or replaced when cloned.</summary>
    internal virtual bool KeepsName => false;

    internal override void CheckErase()
    {
        if (KeepsName) throw Errors.New(ErrorStatus.CannotBeErasedByCaller, RecordName);
    }
}

public sealed class LayerTableRecord : SymbolTableRecord
{
    private Color _color = Color.FromColorIndex(ColorMethod.ByAci, 7);
    private bool _isLocked;
    private bool _isFrozen;
    private bool _isHidden;
    private LineWeight _lineWeight = LineWeight.ByLineWeightDefault;

    /// <summary>
    /// Color, IsHidden and LineWeight have no setters in this stub, unlike AutoCAD, where each of
    /// them can be set.
    /// </summary>
    public Color Color => _color;

    public bool IsLocked
    {
        get => _isLocked;
        set => _isLocked = value;
    }

    public bool IsFrozen
    {
        get => _isFrozen;
        set => _isFrozen = value;
    }

    public bool IsHidden => _isHidden;

    public LineWeight LineWeight => _lineWeight;

    internal override bool KeepsName => RecordName == "0";

    internal override string DxfName => "LAYER";

    internal override void CheckErase()
    {
        base.CheckErase();
        if (Db != null && Db.Clayer == Id) throw Errors.New(ErrorStatus.CannotBeErasedByCaller, "current layer " + RecordName);
    }
}

/// <summary>A block definition: an ordered list of entities. Model and paper spaces are the blocks of layouts.</summary>
public sealed class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
{
    public const string ModelSpace = "*Model_Space";
    public const string PaperSpace = "*Paper_Space";

    internal List<ObjectId> EntityIds = new();
    private Point3d _origin;
    private ObjectId _layoutId;

    /// <summary>The base point of the definition: it lands on a reference's position.</summary>
    public Point3d Origin
    {
        get => _origin;
        set => _origin = value;
    }

    public ObjectId LayoutId
    {
        get => _layoutId;
        internal set => _layoutId = value;
    }

    public bool IsLayout => !_layoutId.IsNull;

    internal override bool KeepsName => IsLayout;

    internal override string DxfName => "BLOCK_RECORD";

    public ObjectId AppendEntity(Entity entity)
    {
        if (Db == null) throw Errors.New(ErrorStatus.NotInDatabase);
        if (entity.Db != null) throw Errors.New(ErrorStatus.AlreadyInDb, entity.Id.ToString());
        Db.AddObject(entity, Id);
        entity.SetDefaults(Db);
        EntityIds.Add(entity.Id);
        return entity.Id;
    }

    /// <summary>The block references (not erased) that show this definition.</summary>
    public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity) =>
        new(Db == null
            ? Enumerable.Empty<ObjectId>()
            : Db.Objects.Values.OfType<BlockReference>().Where(r => !r.IsErased && r.BlockTableRecord == Id).Select(r => r.Id));

    public IEnumerator<ObjectId> GetEnumerator() => Entities().Select(e => e.Id).ToList().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>The entities not erased, in drawing order.</summary>
    internal IEnumerable<Entity> Entities() => EntityIds.Select(id => id.Target).OfType<Entity>().Where(e => !e.IsErased);

    internal override void VisitIds(Func<ObjectId, ObjectId> visit) => _layoutId = visit(_layoutId);

    internal override DBObject CopyForClone()
    {
        var copy = (BlockTableRecord)base.CopyForClone();
        copy.EntityIds = new List<ObjectId>();
        copy._layoutId = ObjectId.Null;
        return copy;
    }
}

public sealed class DimStyleTableRecord : SymbolTableRecord
{
    private double _dimscale = 1;

    /// <summary>
    /// Dimscale has no setter here and stays 1, unlike AutoCAD, where it can be set.
    /// </summary>
    public double Dimscale => _dimscale;

    internal override string DxfName => "DIMSTYLE";
}

public sealed class TextStyleTableRecord : SymbolTableRecord
{
    private string _fileName = "txt";
    private double _textSize;

    /// <summary>
    /// FileName and TextSize have no setters in this stub, unlike AutoCAD, where both can be set.
    /// </summary>
    public string FileName => _fileName;

    /// <summary>Fixed text height; 0 lets each text choose its own.</summary>
    public double TextSize => _textSize;

    internal override string DxfName => "STYLE";
}

/// <summary>A view: what a window shows (target, direction, twist, and the width and height around CenterPoint).</summary>
public sealed class ViewTableRecord : SymbolTableRecord
{
    public Point2d CenterPoint { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }

    public Point3d Target { get; set; }

    public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;

    public double ViewTwist { get; set; }

    internal override string DxfName => "VIEW";
}

public static class SymbolUtilityServices
{
    public static ObjectId GetBlockModelSpaceId(Database db) => db.BlockTableObject[BlockTableRecord.ModelSpace];
}
