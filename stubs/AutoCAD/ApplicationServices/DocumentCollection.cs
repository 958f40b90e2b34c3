// Stand-in for the AutoCAD .NET API (host not available here).
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ApplicationServices;

/// <summary>The open documents of the host; one of them is active.</summary>
public class DocumentCollection
{
    private readonly List<Document> _documents = new();
    private Document? _active;

    internal DocumentCollection()
    {
    }

    /// <summary>The active document; making a document active makes its database the working database.</summary>
    public Document MdiActiveDocument
    {
        get => _active!;
        set
        {
            if (value != null && !_documents.Contains(value))
                throw new ArgumentException("The document is not open in this host.", nameof(value));
            _active = value;
            HostApplicationServices.WorkingDatabase = value?.Database!;
        }
    }

    /// <summary>Opens a drawing file (the stand-in's drawing format) and makes it the active document.</summary>
    public Document Open(string fileName)
    {
        var path = Path.GetFullPath(fileName);
        var database = new Database(false, true);
        database.ReadDwgFile(path, FileShare.ReadWrite, true, string.Empty);
        return Add(new Document(database, path, true));
    }

    /// <summary>Opens a drawing held in memory as a new, unnamed document and makes it active.</summary>
    public Document Add(Database database) =>
        Add(new Document(database, $"Drawing{_documents.Count + 1}.dwg", false));

    private Document Add(Document document)
    {
        _documents.Add(document);
        MdiActiveDocument = document;
        return document;
    }
}
