// Stand-in for the IDE's text model (positions, ranges, documents and views); not the real
// framework. Lines and offsets are 1-based.
using System;
using System.Collections.Generic;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.StructuralParser;

namespace DevExpress.CodeRush.StructuralParser
{
    public struct SourcePoint : IComparable<SourcePoint>
    {
        public int Line;
        public int Offset;
        public SourcePoint(int line, int offset) { Line = line; Offset = offset; }
        public static SourcePoint Empty => new SourcePoint(0, 0);
        public bool IsEmpty => Line == 0 && Offset == 0;
        public int CompareTo(SourcePoint other) => Line != other.Line ? Line.CompareTo(other.Line) : Offset.CompareTo(other.Offset);
        public static bool operator ==(SourcePoint a, SourcePoint b) => a.Line == b.Line && a.Offset == b.Offset;
        public static bool operator !=(SourcePoint a, SourcePoint b) => !(a == b);
        public static bool operator <(SourcePoint a, SourcePoint b) => a.CompareTo(b) < 0;
        public static bool operator >(SourcePoint a, SourcePoint b) => a.CompareTo(b) > 0;
        public static bool operator <=(SourcePoint a, SourcePoint b) => a.CompareTo(b) <= 0;
        public static bool operator >=(SourcePoint a, SourcePoint b) => a.CompareTo(b) >= 0;
        public static implicit operator TextPoint(SourcePoint p) => new TextPoint { Line = p.Line, Offset = p.Offset };
        public override bool Equals(object obj) => obj is SourcePoint p && p == this;
        public override int GetHashCode() => Line * 397 ^ Offset;
        public override string ToString() => Line + ":" + Offset;
    }

    public struct TextPoint
    {
        public int Line;
        public int Offset;
    }

    public class SourceRange
    {
        public SourcePoint Start;
        public SourcePoint End;
        TextDocument _BoundTo;

        public SourceRange() { }
        public SourceRange(SourcePoint start, SourcePoint end) { Start = start; End = end; }
        public SourceRange(int startLine, int startOffset, int endLine, int endOffset)
            : this(new SourcePoint(startLine, startOffset), new SourcePoint(endLine, endOffset)) { }

        public static SourceRange Empty => new SourceRange();
        public bool IsEmpty => Start.IsEmpty && End.IsEmpty;
        public bool Contains(SourcePoint point) => !IsEmpty && Start <= point && point <= End;
        public bool StartsBefore(int line, int offset) => Start < new SourcePoint(line, offset);
        public SourceRange Clone() => new SourceRange(Start, End);

        /// <summary>The range follows later edits of the document until RemoveBinding.</summary>
        public void BindToCode(TextDocument document)
        {
            RemoveBinding();
            _BoundTo = document;
            document.BoundRanges.Add(this);
        }
        public void RemoveBinding()
        {
            _BoundTo?.BoundRanges.Remove(this);
            _BoundTo = null;
        }

        public static bool operator ==(SourceRange a, SourceRange b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.Start == b.Start && a.End == b.End;
        }
        public static bool operator !=(SourceRange a, SourceRange b) => !(a == b);
        public override bool Equals(object obj) => obj is SourceRange r && r == this;
        public override int GetHashCode() => Start.GetHashCode() ^ End.GetHashCode() * 31;
        public override string ToString() => Start + "-" + End;
    }
}

namespace DevExpress.DXCore.TextBuffers
{
    public interface ICompoundAction
    {
        void Close();
    }
}

namespace DevExpress.CodeRush.Core
{
    using DevExpress.DXCore.TextBuffers;

    public class TextView
    {
        public SourceRange Visible { get; private set; }
        public void MakeVisible(SourceRange range) { Visible = range; }
    }

    /// <summary>A file's text, the caret and selection of its view, and its latest parse.</summary>
    public class TextDocument
    {
        SourceFile _FileNode;
        string _ParsedText;
        internal readonly List<SourceRange> BoundRanges = new List<SourceRange>();

        public TextDocument(string path, string text)
        {
            FilePath = path;
            Text = text;
            LineTerminator = text.Contains("\r\n") || !text.Contains("\n") ? "\r\n" : "\n";
            ActiveView = new TextView();
        }

        public string FilePath { get; }
        public string Text { get; private set; }
        public string LineTerminator { get; }
        public TextView ActiveView { get; }
        public SourcePoint Caret { get; set; } = new SourcePoint(1, 1);
        public SourceRange Selection { get; set; } = SourceRange.Empty;
        public List<string> CompoundActions { get; } = new List<string>();

        public string LanguageID
        {
            get
            {
                string extension = System.IO.Path.GetExtension(FilePath).ToLowerInvariant();
                if (extension == ".cs") return "CSharp";
                if (extension == ".js") return "JavaScript";
                if (extension == ".html" || extension == ".htm") return "HTML";
                return "PlainText";
            }
        }

        /// <summary>The source file of the latest parse; parses once when nothing was parsed yet.</summary>
        public SourceFile FileNode
        {
            get
            {
                if (_FileNode == null) Parse();
                return _FileNode;
            }
        }

        public bool TextChangedSinceParse => _ParsedText != Text;

        internal void Parse()
        {
            _ParsedText = Text;
            _FileNode = Parsing.Parse(this);
        }

        string[] Lines => Text.Replace("\r\n", "\n").Split('\n');

        public string GetLine(int line)
        {
            string[] lines = Lines;
            return line >= 1 && line <= lines.Length ? lines[line - 1] : string.Empty;
        }

        public SourceRange GetLineRange(int line) =>
            new SourceRange(line, 1, line, GetLine(line).Length + 1);

        /// <summary>The index in Text of a point; points past a line's end clamp to it.</summary>
        public int GetIndex(SourcePoint point)
        {
            int index = 0;
            int line = 1;
            while (line < point.Line)
            {
                int next = Text.IndexOf('\n', index);
                if (next < 0) return Text.Length;
                index = next + 1;
                line++;
            }
            int lineEnd = Text.IndexOf('\n', index);
            if (lineEnd < 0) lineEnd = Text.Length;
            else if (lineEnd > index && Text[lineEnd - 1] == '\r') lineEnd--;
            return Math.Min(index + Math.Max(point.Offset, 1) - 1, lineEnd);
        }

        public SourcePoint GetPoint(int index)
        {
            int line = 1;
            int lineStart = 0;
            for (int i = 0; i < index && i < Text.Length; i++)
            {
                if (Text[i] == '\n')
                {
                    line++;
                    lineStart = i + 1;
                }
            }
            return new SourcePoint(line, index - lineStart + 1);
        }

        public string GetText(SourceRange range)
        {
            int start = GetIndex(range.Start);
            return Text.Substring(start, Math.Max(0, GetIndex(range.End) - start));
        }

        public string ToDocumentTerminators(string text) =>
            text.Replace("\r\n", "\n").Replace("\n", LineTerminator);

        /// <summary>Replaces the range's text; bound ranges follow the change.</summary>
        public SourceRange SetText(SourceRange range, string text)
        {
            text = ToDocumentTerminators(text);
            int start = GetIndex(range.Start);
            int end = Math.Max(start, GetIndex(range.End));
            var bound = new List<(SourceRange, int, int)>();
            foreach (SourceRange r in BoundRanges)
                bound.Add((r, GetIndex(r.Start), GetIndex(r.End)));
            Text = Text.Substring(0, start) + text + Text.Substring(end);
            int Follow(int index, bool isEnd)
            {
                if (index < start) return index;
                if (start == end) return index == start && isEnd ? index : index + text.Length;
                if (index >= end) return index + text.Length - (end - start);
                return isEnd ? start + text.Length : start;
            }
            foreach (var (r, s, e) in bound)
            {
                r.Start = GetPoint(Follow(s, false));
                r.End = GetPoint(Follow(e, true));
            }
            return new SourceRange(GetPoint(start), GetPoint(start + text.Length));
        }

        public SourceRange InsertText(SourcePoint point, string text) => SetText(new SourceRange(point, point), text);
        public void DeleteText(SourceRange range) => SetText(range, string.Empty);

        /// <summary>Re-indents the range's lines by brace depth: four spaces a level, or a tab
        /// where the document indents with tabs.</summary>
        public void Format(SourceRange range)
        {
            string[] lines = Lines;
            bool tabs = Array.Exists(lines, l => l.StartsWith("\t"));
            int depth = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                string trimmed = lines[i].Trim();
                int line = i + 1;
                if (line >= range.Start.Line && line <= range.End.Line)
                {
                    int level = Math.Max(0, depth - (trimmed.StartsWith("}") ? 1 : 0));
                    string indent = trimmed.Length == 0 ? string.Empty : tabs ? new string('\t', level) : new string(' ', 4 * level);
                    int oldIndent = lines[i].Length - lines[i].TrimStart().Length;
                    if (lines[i].Substring(0, oldIndent) != indent || trimmed.Length == 0 && lines[i].Length > 0)
                        SetText(new SourceRange(line, 1, line, trimmed.Length == 0 ? lines[i].Length + 1 : oldIndent + 1), indent);
                }
                depth += CountBraces(trimmed);
            }
        }

        static int CountBraces(string line)
        {
            int depth = 0;
            char quote = '\0';
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quote != '\0')
                {
                    if (c == '\\') i++;
                    else if (c == quote) quote = '\0';
                }
                else if (c == '"' || c == '\'') quote = c;
                else if (c == '/' && i + 1 < line.Length && line[i + 1] == '/') break;
                else if (c == '{') depth++;
                else if (c == '}') depth--;
            }
            return depth;
        }

        public ICompoundAction NewCompoundAction(string name, bool b)
        {
            CompoundActions.Add(name);
            return new CompoundAction();
        }

        class CompoundAction : ICompoundAction
        {
            public void Close() { }
        }
    }
}
