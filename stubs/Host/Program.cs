// Stand-in for the AutoCAD host program (host not available here): loads the add-in, opens a drawing as the
// active document, runs commands by their CommandMethod names, then saves the drawing.
// Usage: Host [LanvoRo.dll] <drawing.json> COMMAND [COMMAND...]
using System.Reflection;
using System.Runtime.Loader;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

var addInGiven = args.Length > 0 && args[0].EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
var addInPath = addInGiven ? Path.GetFullPath(args[0]) : Path.Combine(AppContext.BaseDirectory, "LanvoRo.dll");
var rest = addInGiven ? args[1..] : args;
if (rest.Length < 2)
{
    Console.Error.WriteLine("Usage: Host [LanvoRo.dll] <drawing.json> COMMAND [COMMAND...]");
    return 2;
}

// NETLOAD: the add-in's own dependencies are looked up beside it.
var addInFolder = Path.GetDirectoryName(addInPath)!;
AssemblyLoadContext.Default.Resolving += (context, name) =>
{
    var candidate = Path.Combine(addInFolder, name.Name + ".dll");
    return File.Exists(candidate) ? context.LoadFromAssemblyPath(candidate) : null;
};
var commands = FindCommands(AssemblyLoadContext.Default.LoadFromAssemblyPath(addInPath));

// A missing drawing file starts a new drawing that is saved under that name.
var drawingPath = Path.GetFullPath(rest[0]);
var documents = Application.DocumentManager;
var document = File.Exists(drawingPath) ? documents.Open(drawingPath) : documents.Add(new Database(true, true));
var instances = new Dictionary<(Document, Type), object>();
var failed = false;

foreach (var name in rest.Skip(1))
{
    Run(name);
    // Commands sent by SendStringToExecute run once the current command has ended.
    while (documents.MdiActiveDocument.QueuedCommands.TryDequeue(out var queued))
        Run(queued.Trim().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "");
}

document.Database.SaveAs(drawingPath, true, DwgVersion.Current, null);
Console.WriteLine();
return failed ? 1 : 0;

void Run(string name)
{
    var active = documents.MdiActiveDocument;
    active.Editor.WriteMessage($"\nCommand: {name}");
    if (!commands.TryGetValue(name.TrimStart('_', '.'), out var method))
    {
        active.Editor.WriteMessage($"\nUnknown command \"{name}\".");
        return;
    }
    try
    {
        object? instance = null;
        var key = (active, method.DeclaringType!);
        if (!method.IsStatic && !instances.TryGetValue(key, out instance))
            instances[key] = instance = Activator.CreateInstance(key.Item2)!;
        method.Invoke(instance, null);
    }
    catch (TargetInvocationException e)
    {
        failed = true;
        Console.Error.WriteLine($"\nCommand {name} failed: {e.InnerException}");
    }
}

// Every [CommandMethod] of the add-in by its global name (AutoCAD command names ignore case).
static Dictionary<string, MethodInfo> FindCommands(Assembly assembly)
{
    Type[] types;
    try { types = assembly.GetTypes(); }
    catch (ReflectionTypeLoadException e) { types = e.Types.OfType<Type>().ToArray(); } // types built on WPF do not load here
    var found = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
    foreach (var type in types)
    foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
        foreach (var attribute in method.GetCustomAttributes<CommandMethodAttribute>())
            found[attribute.GlobalName] = method;
    return found;
}
