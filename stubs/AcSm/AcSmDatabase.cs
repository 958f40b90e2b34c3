// Stand-in for the sheet-set interop (ACSMCOMPONENTS24Lib): the manager and the database, which keep the sheet set in
// memory and write it to its .dst path as plain text (DstText below) when it is unlocked and closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ACSMCOMPONENTS24Lib
{
    public class AcSmSheetSetMgr
    {
        /// <summary>Opens the sheet set kept in <paramref name="fileName"/> (or in the template, when one is named);
        /// a path with no file starts an empty sheet set.</summary>
        public AcSmDatabase CreateDatabase(string fileName, string templateFileName, bool alwaysCreate)
        {
            if (!alwaysCreate && File.Exists(fileName))
                throw new IOException($"The sheet set file '{fileName}' already exists.");
            var source = !string.IsNullOrEmpty(templateFileName) ? templateFileName : File.Exists(fileName) ? fileName : null;
            return new AcSmDatabase(Path.GetFullPath(fileName), source == null ? null : File.ReadAllText(source));
        }

        public void Close(AcSmDatabase database) => database.Close();
    }

    public class AcSmDatabase
    {
        private readonly string _fileName;
        private readonly AcSmSheetSet _sheetSet;
        private string _committed;
        private object? _lockOwner;

        internal AcSmDatabase(string fileName, string? text)
        {
            _fileName = fileName;
            _sheetSet = new AcSmSheetSet(this);
            if (text != null) DstText.Read(text, _sheetSet);
            _committed = DstText.Write(_sheetSet);
        }

        public AcSmSheetSet GetSheetSet() => _sheetSet;

        public string GetFileName() => _fileName;

        public void LockDb(object owner)
        {
            if (_lockOwner != null) throw new InvalidOperationException("The sheet set database is already locked.");
            _lockOwner = owner;
        }

        /// <summary>Commits the changes made under the lock, or puts the sheet set back as it was.</summary>
        public void UnlockDb(object owner, bool commit)
        {
            if (_lockOwner == null || !ReferenceEquals(_lockOwner, owner))
                throw new InvalidOperationException("The sheet set database is not locked by this owner.");
            if (commit) _committed = DstText.Write(_sheetSet);
            else DstText.Read(_committed, _sheetSet);
            _lockOwner = null;
        }

        internal void CheckLocked()
        {
            if (_lockOwner == null) throw new InvalidOperationException("The sheet set database must be locked to be changed.");
        }

        internal void Close()
        {
            if (_lockOwner != null) throw new InvalidOperationException("The sheet set database is still locked.");
            File.WriteAllText(_fileName, _committed);
        }
    }

    /// <summary>
    /// The .dst text: a header line, then one line per item, fields separated by tabs (a tab, line break or
    /// backslash inside a field is written \t, \n, \r, \\). A sheet line that starts with a tab belongs to the
    /// subset above it.
    ///   LanvoRo sheet set
    ///   Name	name
    ///   Desc	description
    ///   Subset	name	description	new sheet location	template drawing	template layout	prompt for template
    ///   Sheet	name	description	number	title	drawing file	layout name
    /// </summary>
    internal static class DstText
    {
        internal const string Header = "LanvoRo sheet set";

        internal static string Write(AcSmSheetSet set)
        {
            var text = new StringBuilder().Append(Header).Append('\n');
            Line(text, "", "Name", set.Name);
            Line(text, "", "Desc", set.Desc);
            foreach (var component in set.Components)
            {
                if (component is AcSmSheet sheet) Sheet(text, "", sheet);
                else if (component is AcSmSubset subset)
                {
                    Line(text, "", "Subset", subset.Name, subset.Desc, subset.NewSheetLocation.FileName,
                        subset.DefDwtLayout.FileName, subset.DefDwtLayout.Name, subset.PromptForDwt.ToString());
                    foreach (var s in subset.Sheets) Sheet(text, "\t", s);
                }
            }
            return text.ToString();
        }

        internal static void Read(string text, AcSmSheetSet set)
        {
            var lines = text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToList();
            if (lines.Count == 0 || lines[0] != Header)
                throw new InvalidDataException("The file is not a sheet set file (its first line must be '" + Header + "').");
            set.Name = set.Desc = "";
            set.Components.Clear();
            AcSmSubset? subset = null;
            foreach (var line in lines.Skip(1))
            {
                var inSubset = line.StartsWith('\t');
                var f = line.TrimStart('\t').Split('\t').Select(Unescape).ToArray();
                string F(int i) => i < f.Length ? f[i] : "";
                switch (f[0])
                {
                    case "Name": set.Name = F(1); break;
                    case "Desc": set.Desc = F(1); break;
                    case "Subset":
                        subset = new AcSmSubset(set.Db, F(1), F(2));
                        subset.NewSheetLocation.FileName = F(3);
                        subset.DefDwtLayout.FileName = F(4);
                        subset.DefDwtLayout.Name = F(5);
                        subset.PromptForDwt = bool.TryParse(F(6), out var prompt) && prompt;
                        set.Components.Add(subset);
                        break;
                    case "Sheet":
                        var sheet = new AcSmSheet(set.Db, F(1), F(2)) { Number = F(3), Title = F(4) };
                        if (F(5).Length > 0 || F(6).Length > 0)
                            sheet.Layout = new AcSmAcDbLayoutReference { FileName = F(5), Name = F(6) };
                        if (!inSubset) set.Components.Add(sheet);
                        else if (subset != null) subset.Sheets.Add(sheet);
                        else throw new InvalidDataException("A subset's sheet comes before any subset.");
                        break;
                    default: throw new InvalidDataException($"Unknown sheet set line '{f[0]}'.");
                }
            }
        }

        private static void Sheet(StringBuilder text, string indent, AcSmSheet s) =>
            Line(text, indent, "Sheet", s.Name, s.Desc, s.Number, s.Title, s.Layout?.FileName ?? "", s.Layout?.Name ?? "");

        private static void Line(StringBuilder text, string indent, params string[] fields) =>
            text.Append(indent).Append(string.Join('\t', fields.Select(Escape))).Append('\n');

        private static string Escape(string s) =>
            s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            var b = new StringBuilder();
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                var c = s[++i];
                b.Append(c switch { 't' => '\t', 'n' => '\n', 'r' => '\r', _ => c });
            }
            return b.ToString();
        }
    }
}
