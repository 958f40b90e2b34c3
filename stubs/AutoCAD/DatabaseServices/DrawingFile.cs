// Stand-in for the AutoCAD .NET API (host not available here): drawings on disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices;

/// <summary>
/// The stand-in's own drawing file (not DWG): JSON { "format", "header", "objects" }. Every object not erased
/// is written with its "$type" and its data fields (not those marked [NonSerialized]); ids are written as
/// handles, enums by name, points as {"X","Y","Z"}.
/// </summary>
internal static class DrawingFile
{
    private const string Format = "AutoCAD stand-in drawing 1";

    internal static void Write(Database db, string path)
    {
        var objects = new JsonArray();
        foreach (var obj in db.Objects.Values.Where(o => !o.IsErased))
        {
            objects.Add(WriteFields(obj, new JsonObject { ["$type"] = obj.GetType().Name }));
        }
        var root = new JsonObject { ["format"] = Format, ["header"] = WriteFields(db.Header, new JsonObject()), ["objects"] = objects };
        File.WriteAllText(path, root.ToJsonString());
        db.Filename = Path.GetFullPath(path);
    }

    /// <summary>
    /// Reads only files written by Write. Any other file, DWG included, fails with FilerError,
    /// whereas AutoCAD's Database.ReadDwgFile reads DWG.
    /// </summary>
    internal static void Read(Database db, string path)
    {
        if (!File.Exists(path)) throw Errors.New(ErrorStatus.FileNotFound, path);
        try
        {
            var root = JsonNode.Parse(File.ReadAllText(path))!.AsObject();
            if ((string?)root["format"] != Format) throw Errors.New(ErrorStatus.FilerError, "not a stand-in drawing: " + path);
            var header = (DrawingHeader)ReadValue(root["header"], typeof(DrawingHeader), db)!;
            var objects = new List<DBObject>();
            foreach (var node in root["objects"]!.AsArray())
            {
                var type = typeof(DBObject).Assembly.GetType(typeof(DBObject).Namespace + "." + (string?)node!["$type"]);
                if (type == null || !typeof(DBObject).IsAssignableFrom(type)) throw Errors.New(ErrorStatus.FilerError, "unknown object type");
                objects.Add((DBObject)ReadValue(node, type, db)!);
            }
            db.Objects.Clear();
            db.Header = header;
            foreach (var obj in objects)
            {
                obj.Db = db;
                db.Objects[obj.Handle] = obj;
            }
        }
        catch (System.Exception e) when (e is JsonException or InvalidOperationException or FormatException or ArgumentException)
        {
            throw Errors.New(ErrorStatus.FilerError, $"{path}: {e.Message}");
        }
        db.Filename = Path.GetFullPath(path);
    }

    private static JsonObject WriteFields(object obj, JsonObject node)
    {
        foreach (var field in Fields(obj.GetType())) node[Name(field)] = WriteValue(field.GetValue(obj));
        return node;
    }

    private static JsonNode? WriteValue(object? value) => value switch
    {
        null => null,
        string s => s,
        bool b => b,
        double d => d,
        int i => i,
        short s => s,
        long l => l,
        Enum e => e.ToString(),
        ObjectId id => id.Handle,
        IEnumerable list => new JsonArray(list.Cast<object?>().Select(WriteValue).ToArray()),
        _ => WriteFields(value, new JsonObject()),
    };

    private static object? ReadValue(JsonNode? node, Type type, Database db)
    {
        if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (type == typeof(ObjectId))
        {
            var handle = node.GetValue<long>();
            return handle == 0 ? ObjectId.Null : new ObjectId(db, handle);
        }
        if (type.IsEnum) return Enum.Parse(type, node.GetValue<string>());
        if (type == typeof(string) || type.IsPrimitive) return node.Deserialize(type);
        if (type.IsArray)
        {
            var items = node.AsArray();
            var array = Array.CreateInstance(type.GetElementType()!, items.Count);
            for (var i = 0; i < items.Count; i++) array.SetValue(ReadValue(items[i], type.GetElementType()!, db), i);
            return array;
        }
        if (typeof(IList).IsAssignableFrom(type))
        {
            var list = (IList)Activator.CreateInstance(type)!;
            foreach (var item in node.AsArray()) list.Add(ReadValue(item, type.GetGenericArguments()[0], db));
            return list;
        }
        var obj = RuntimeHelpers.GetUninitializedObject(type);
        var fields = node.AsObject();
        foreach (var field in Fields(type)) field.SetValue(obj, ReadValue(fields[Name(field)], field.FieldType, db));
        return obj;
    }

    private static IEnumerable<FieldInfo> Fields(Type type)
    {
        for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!field.IsDefined(typeof(NonSerializedAttribute))) yield return field;
    }

    /// <summary>"_color" gives "color", an auto-property's "&lt;X&gt;k__BackingField" gives "X".</summary>
    private static string Name(FieldInfo field) =>
        field.Name.StartsWith('<') ? field.Name[1..field.Name.IndexOf('>')] : field.Name.TrimStart('_');
}
