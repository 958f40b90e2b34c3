// Stand-in for the AutoCAD .NET API (host not available here).
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices;

/// <summary>An open drawing: its database, its command line (Editor) and the commands waiting to run.</summary>
public class Document
{
    internal Document(Database database, string name, bool isNamedDrawing)
    {
        Database = database;
        Name = name;
        IsNamedDrawing = isNamedDrawing;
        Editor = new Editor(this);
    }

    public Database Database { get; }
    public Editor Editor { get; }

    /// <summary>Full path of the drawing file, or "DrawingN.dwg" for a drawing never saved.</summary>
    public string Name { get; }

    public bool IsNamedDrawing { get; }

    public TransactionManager TransactionManager => Database.TransactionManager;

    /// <summary>Command strings sent by SendStringToExecute, in order; the host runs them after the current command.</summary>
    public Queue<string> QueuedCommands { get; } = new();

    internal int LockCount { get; set; }

    public DocumentLock LockDocument() => new(this);

    public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
    {
        if (activate) Application.DocumentManager.MdiActiveDocument = this;
        QueuedCommands.Enqueue(command);
    }
}

/// <summary>Holds the document locked until disposed.</summary>
public sealed class DocumentLock : System.IDisposable
{
    private Document? _document;

    internal DocumentLock(Document document)
    {
        _document = document;
        _document.LockCount++;
    }

    public void Dispose()
    {
        if (_document == null) return;
        _document.LockCount--;
        _document = null;
    }
}
