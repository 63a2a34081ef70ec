// Stand-in for the IDE framework's text replacement classes. Not the real framework.
using System.Collections.Generic;
using System.Linq;
using DevExpress.CodeRush.StructuralParser;

namespace DevExpress.CodeRush.Core.Replacement
{
    public class FileChange
    {
        public FileChange(string path, SourceRange range, string text)
        {
            Path = path;
            Range = range;
            Text = text;
        }
        public FileChange(string path, SourcePoint point, string text) : this(path, new SourceRange(point, point), text) { }
        public string Path { get; }
        public SourceRange Range { get; }
        public string Text { get; }
    }

    public class FileChangeCollection : List<FileChange> { }

    public class Change { }

    /// <summary>Replaces the text of a range bound to the document, so it follows earlier edits.</summary>
    public class SetTextChange : Change
    {
        public SetTextChange(DocChangeElement docChange, SourceRange range, string text)
        {
            Range = range.Clone();
            Range.BindToCode(docChange.Document);
            NewText = text;
        }
        public SourceRange Range { get; }
        public string NewText { get; set; }
    }

    public class DocChangeElement
    {
        public DocChangeElement(TextDocument document) { Document = document; }
        public DocChangeElement(SourceFile file) : this(file.Document) { }
        public TextDocument Document { get; }
        public List<Change> Changes { get; } = new List<Change>();
        public void AddChange(Change change) => Changes.Add(change);

        internal void Apply()
        {
            foreach (SetTextChange change in Changes.OfType<SetTextChange>())
            {
                Document.SetText(change.Range, change.NewText);
                change.Range.RemoveBinding();
            }
        }
    }

    public interface IDocChangeElementCollection : IEnumerable<DocChangeElement> { }
    public class DocChangeElementCollection : List<DocChangeElement>, IDocChangeElementCollection { }

    public class CodeReplacer
    {
        public DocChangeElementCollection ValidDocChangeElements { get; } = new DocChangeElementCollection();
        public void AddChangeElement(DocChangeElement docChange) => ValidDocChangeElements.Add(docChange);
        public void ExecuteAllChanges()
        {
            foreach (DocChangeElement docChange in ValidDocChangeElements)
                docChange.Apply();
        }
    }
}
