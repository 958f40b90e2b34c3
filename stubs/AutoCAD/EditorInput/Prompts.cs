// Stand-in for the AutoCAD .NET API (host not available here).
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput;

/// <summary>
/// Only three statuses, numbered 0 to 2 by default; AutoCAD's own PromptStatus has more members,
/// such as Keyword and None, and other numeric values, so code that compares statuses as numbers or
/// expects a keyword reply behaves differently here.
/// </summary>
public enum PromptStatus
{
    OK,
    Cancel,
    Error
}

public abstract class PromptOptions
{
    protected PromptOptions(string message) => Message = message;

    public string Message { get; set; }
}

public class PromptPointOptions : PromptOptions
{
    public PromptPointOptions(string message) : base(message)
    {
    }
}

public class PromptIntegerOptions : PromptOptions
{
    public PromptIntegerOptions(string message) : base(message)
    {
    }

    public int LowerLimit { get; set; } = int.MinValue;
    public int UpperLimit { get; set; } = int.MaxValue;
}

public class PromptDoubleOptions : PromptOptions
{
    public PromptDoubleOptions(string message) : base(message)
    {
    }
}

public class PromptSelectionOptions
{
    public string MessageForAdding { get; set; } = "Select objects:";
}

public abstract class PromptResult
{
    protected PromptResult(PromptStatus status) => Status = status;

    public PromptStatus Status { get; }
}

public class PromptPointResult : PromptResult
{
    internal PromptPointResult(PromptStatus status, Point3d value = default) : base(status) => Value = value;

    public Point3d Value { get; }
}

public class PromptIntegerResult : PromptResult
{
    internal PromptIntegerResult(PromptStatus status, int value = 0) : base(status) => Value = value;

    public int Value { get; }
}

public class PromptDoubleResult : PromptResult
{
    internal PromptDoubleResult(PromptStatus status, double value = 0) : base(status) => Value = value;

    public double Value { get; }
}

public class PromptSelectionResult : PromptResult
{
    internal PromptSelectionResult(PromptStatus status, SelectionSet? value = null) : base(status) => Value = value!;

    /// <summary>The selected objects; null unless the status is OK.</summary>
    public SelectionSet Value { get; }
}

/// <summary>Conditions an object must meet to be selected: pairs of DXF group code and value.</summary>
public class SelectionFilter
{
    public SelectionFilter(TypedValue[] value) => Value = value;

    internal TypedValue[] Value { get; }
}

public class SelectedObject
{
    internal SelectedObject(ObjectId objectId) => ObjectId = objectId;

    public ObjectId ObjectId { get; }
}

public class SelectionSet : IEnumerable<SelectedObject>
{
    private readonly List<SelectedObject> _objects;

    internal SelectionSet(List<SelectedObject> objects) => _objects = objects;

    public ObjectId[] GetObjectIds() => _objects.ConvertAll(o => o.ObjectId).ToArray();

    public IEnumerator<SelectedObject> GetEnumerator() => _objects.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
