// Stand-in for the AutoCAD .NET API (host not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.EditorInput;

/// <summary>
/// The command line of a document. Messages go to standard output. Prompts take their answers,
/// in order, from Input (Point3d or Point2d for a point, int, double, a sequence of ObjectId for a
/// selection); an empty queue, or an answer of another kind, cancels the prompt.
/// </summary>
public class Editor
{
    private readonly Dictionary<string, ViewTableRecord> _views = new(StringComparer.OrdinalIgnoreCase);

    internal Editor(Document document) => Document = document;

    public Document Document { get; }

    /// <summary>Answers for the coming prompts, supplied by the host or a test.</summary>
    public Queue<object> Input { get; } = new();

    public void WriteMessage(string message) => Console.Write(message);

    public void WriteMessage(string format, params object[] args) =>
        Console.Write(string.Format(CultureInfo.CurrentCulture, format, args));

    public PromptPointResult GetPoint(PromptPointOptions options)
    {
        WriteMessage(options.Message);
        return Answer() switch
        {
            Point3d p => new PromptPointResult(PromptStatus.OK, p),
            Point2d p => new PromptPointResult(PromptStatus.OK, new Point3d(p.X, p.Y, 0)),
            _ => new PromptPointResult(PromptStatus.Cancel)
        };
    }

    /// <summary>A value outside the limits is refused and the next answer is taken, as the command line re-prompts.</summary>
    public PromptIntegerResult GetInteger(PromptIntegerOptions options)
    {
        WriteMessage(options.Message);
        while (Answer() is int value)
        {
            if (value >= options.LowerLimit && value <= options.UpperLimit)
                return new PromptIntegerResult(PromptStatus.OK, value);
            WriteMessage($"\nValue must be between {options.LowerLimit} and {options.UpperLimit}.\n{options.Message}");
        }
        return new PromptIntegerResult(PromptStatus.Cancel);
    }

    public PromptDoubleResult GetDouble(PromptDoubleOptions options)
    {
        WriteMessage(options.Message);
        return Answer() switch
        {
            double d => new PromptDoubleResult(PromptStatus.OK, d),
            int i => new PromptDoubleResult(PromptStatus.OK, i),
            _ => new PromptDoubleResult(PromptStatus.Cancel)
        };
    }

    /// <summary>The picked objects that pass the filter; Error when none does.</summary>
    public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
    {
        WriteMessage(options.MessageForAdding);
        if (Answer() is not IEnumerable<ObjectId> picked) return new PromptSelectionResult(PromptStatus.Cancel);
        var picks = picked.ToHashSet();
        return Select(filter, id => picks.Contains(id));
    }

    /// <summary>Every entity of model space and of the paper layouts that passes the filter; Error when none does.</summary>
    public PromptSelectionResult SelectAll(SelectionFilter filter) => Select(filter, _ => true);

    /// <summary>A copy of the view of the current layout; each layout keeps its own view.</summary>
    public ViewTableRecord GetCurrentView() =>
        Copy(_views.TryGetValue(CurrentLayoutName(), out var view) ? view : LimitsView());

    public void SetCurrentView(ViewTableRecord view) => _views[CurrentLayoutName()] = Copy(view);

    /// <summary>Nothing is drawn on this host, so there is no display to regenerate.</summary>
    public void Regen()
    {
    }

    /// <summary>Runs a built-in command with its answers, e.g. Command("_.ZOOM", "_all").</summary>
    public void Command(params object[] parameters) => RunCommand(parameters);

    public CommandResult CommandAsync(params object[] parameters)
    {
        RunCommand(parameters);
        return new CommandResult();
    }

    /// <summary>Awaitable returned by CommandAsync; the command has already run when it is returned.</summary>
    public sealed class CommandResult : INotifyCompletion
    {
        internal CommandResult()
        {
        }

        public CommandResult GetAwaiter() => this;
        public bool IsCompleted => true;
        public void OnCompleted(Action continuation) => continuation();
        public void GetResult()
        {
        }
    }

    private object? Answer() => Input.Count > 0 ? Input.Dequeue() : null;

    private PromptSelectionResult Select(SelectionFilter filter, Func<ObjectId, bool> picked)
    {
        var selected = DrawingEntities(Document.Database)
            .Where(e => picked(e.Entity.Id) && filter.Value.All(condition => Matches(condition, e.Entity, e.InModelSpace)))
            .Select(e => new SelectedObject(e.Entity.Id))
            .ToList();
        return selected.Count == 0
            ? new PromptSelectionResult(PromptStatus.Error)
            : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(selected));
    }

    /// <summary>The entities of model space and of every paper layout, in layout and drawing order.</summary>
    internal static IEnumerable<(Entity Entity, bool InModelSpace)> DrawingEntities(Database database) =>
        from layout in database.Layouts()
        where layout.BlockTableRecordId.Target is BlockTableRecord
        from entity in ((BlockTableRecord)layout.BlockTableRecordId.Target!).Entities()
        select (entity, layout.ModelType);

    private static bool Matches(TypedValue condition, Entity entity, bool inModelSpace)
    {
        int code = condition.TypeCode;
        if (code == (int)DxfCode.Start)
            return string.Equals(entity.DxfName, (string)condition.Value, StringComparison.OrdinalIgnoreCase);
        if (code == (int)DxfCode.LayerName)
            return string.Equals(entity.Layer, (string)condition.Value, StringComparison.OrdinalIgnoreCase);
        if (code == (int)DxfCode.ViewportVisibility) // 0 model space, 1 paper space
            return Convert.ToInt32(condition.Value) == (inModelSpace ? 0 : 1);
        if (code == (int)DxfCode.Visibility) // 0 visible, 1 invisible
            return Convert.ToInt32(condition.Value) == (entity.Visible ? 0 : 1);
        throw Errors.New(ErrorStatus.InvalidInput, $"selection filter group code {code} is not supported");
    }

    private string CurrentLayoutName() => Document.Database.CurrentLayoutName;

    /// <summary>The view a layout starts with: the limits of its space.</summary>
    private ViewTableRecord LimitsView()
    {
        var database = Document.Database;
        var (min, max) = database.TileMode ? (database.Limmin, database.Limmax) : (database.Plimmin, database.Plimmax);
        return new ViewTableRecord
        {
            CenterPoint = new Point2d((min.X + max.X) / 2, (min.Y + max.Y) / 2),
            Width = max.X - min.X,
            Height = max.Y - min.Y
        };
    }

    private static ViewTableRecord Copy(ViewTableRecord view) => new()
    {
        CenterPoint = view.CenterPoint,
        Width = view.Width,
        Height = view.Height,
        Target = view.Target,
        ViewDirection = view.ViewDirection,
        ViewTwist = view.ViewTwist
    };

    /// <summary>The built-in commands the add-in runs through the command line: ZOOM All and ZOOM Extents.</summary>
    private void RunCommand(object[] parameters)
    {
        var name = ((string)parameters[0]).TrimStart('_', '.', '-').ToUpperInvariant();
        if (name != "ZOOM")
        {
            WriteMessage($"\nUnknown command \"{name}\".");
            return;
        }
        var option = parameters.Length > 1 ? ((string)parameters[1]).TrimStart('_').ToUpperInvariant() : "";
        var database = Document.Database;
        var paper = !database.TileMode;
        var (limMin, limMax) = paper ? (database.Plimmin, database.Plimmax) : (database.Limmin, database.Limmax);
        var limits = new Extents3d(new Point3d(limMin.X, limMin.Y, 0), new Point3d(limMax.X, limMax.Y, 0));
        var drawn = paper ? new Extents3d(database.Pextmin, database.Pextmax) : new Extents3d(database.Extmin, database.Extmax);
        var nothingDrawn = drawn.MinPoint.X > drawn.MaxPoint.X;
        var shown = limits;
        switch (option)
        {
            case "A" or "ALL": // limits and drawn extents together
                if (!nothingDrawn) shown.AddExtents(drawn);
                break;
            case "E" or "EXTENTS":
                if (!nothingDrawn) shown = drawn;
                break;
            default:
                WriteMessage($"\nZOOM option \"{option}\" is not supported.");
                return;
        }
        using var view = GetCurrentView();
        view.CenterPoint = new Point2d((shown.MinPoint.X + shown.MaxPoint.X) / 2, (shown.MinPoint.Y + shown.MaxPoint.Y) / 2);
        view.Width = shown.MaxPoint.X - shown.MinPoint.X;
        view.Height = shown.MaxPoint.Y - shown.MinPoint.Y;
        SetCurrentView(view);
    }
}
