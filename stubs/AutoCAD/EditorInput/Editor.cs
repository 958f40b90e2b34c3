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
/// The command line of a document. Messages go to standard output. Nobody answers a prompt here,
/// so every prompt is cancelled.
/// </summary>
public class Editor
{
    private readonly Dictionary<string, ViewTableRecord> _views = new(StringComparer.OrdinalIgnoreCase);

    internal Editor(Document document) => Document = document;

    public Document Document { get; }

    public void WriteMessage(string message) => Console.Write(message);

    public void WriteMessage(string format, params object[] args) =>
        Console.Write(string.Format(CultureInfo.CurrentCulture, format, args));

    public PromptPointResult GetPoint(PromptPointOptions options)
    {
        WriteMessage(options.Message);
        return new PromptPointResult(PromptStatus.Cancel);
    }

    public PromptIntegerResult GetInteger(PromptIntegerOptions options)
    {
        WriteMessage(options.Message);
        return new PromptIntegerResult(PromptStatus.Cancel);
    }

    public PromptDoubleResult GetDouble(PromptDoubleOptions options)
    {
        WriteMessage(options.Message);
        return new PromptDoubleResult(PromptStatus.Cancel);
    }

    public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
    {
        WriteMessage(options.MessageForAdding);
        return new PromptSelectionResult(PromptStatus.Cancel);
    }

    /// <summary>Every entity of model space and of the paper layouts that passes the filter; Error when none does.</summary>
    public PromptSelectionResult SelectAll(SelectionFilter filter)
    {
        var selected = DrawingEntities(Document.Database)
            .Where(e => filter.Value.All(condition => Matches(condition, e.Entity, e.InModelSpace)))
            .Select(e => new SelectedObject(e.Entity.Id))
            .ToList();
        return selected.Count == 0
            ? new PromptSelectionResult(PromptStatus.Error)
            : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(selected));
    }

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
