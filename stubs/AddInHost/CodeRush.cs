// Stand-in for the IDE framework's CodeRush facade and its services. Not the real framework: each
// service answers plainly from the stand-in host (see Host.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.CodeRush.Core.Replacement;
using DevExpress.CodeRush.StructuralParser;
using DevExpress.DXCore.Constants;

namespace DevExpress.DXCore.Constants
{
    /// <summary>Markers inside generated text, removed when the text is inserted.</summary>
    public static class TextCommands
    {
        public const string Caret = "«Caret»";
        public const string BlockAnchor = "«BlockAnchor»";
        public static string Link(string text) => "«Link»" + text + "«/Link»";
        internal static string Remove(string text) => Regex.Replace(text, "«[^»]*»", string.Empty);
    }
}

namespace DevExpress.CodeRush.Common
{
    public static class ProductManager
    {
        public static bool IsLanguageSupported(string providerName, string languageID) =>
            languageID == "CSharp" || languageID == "JavaScript" || languageID == "HTML";
    }
}

namespace DevExpress.CodeRush.Core
{
    public enum MarkerStyle { Trace }

    public static class CodeRush
    {
        public static LanguageService Language { get; } = new LanguageService();
        public static SourceService Source { get; } = new SourceService();
        public static ContentService Content { get; } = new ContentService();
        public static StrUtilService StrUtil { get; } = new StrUtilService();
        public static TextExpansionService TextExpansions { get; } = new TextExpansionService();
        public static FileService File { get; } = new FileService();
        public static UndoStackService UndoStack { get; } = new UndoStackService();
        public static DocumentService Documents { get; } = new DocumentService();
        public static TextViewService TextViews { get; } = new TextViewService();
        public static MarkerService Markers { get; } = new MarkerService();
        public static StringService Strings { get; } = new StringService();
        public static CodeStyleService CodeStyle { get; } = new CodeStyleService();
        public static XPOService XPO { get; } = new XPOService();
        public static OptionsService Options { get; } = new OptionsService();
        public static ResourceService Resources { get; } = new ResourceService();
    }

    public class LanguageService
    {
        /// <summary>
        /// Always false here, whatever the document; the real service reports whether the active
        /// document is C++.
        /// </summary>
        public bool IsCPlusPlus => false;
        public bool IsCSharp => Host.ActiveDocument?.LanguageID == "CSharp";
        /// <summary>
        /// Fixed to true here; the real service answers for the active language, which is false for
        /// Visual Basic.
        /// </summary>
        public bool IsCaseSensitive => true;

        /// <summary>The element's language; script code in HTML reports JavaScript.</summary>
        public string GetLanguageID(LanguageElement element)
        {
            for (LanguageElement e = element; e != null; e = e.Parent)
                if (e.Language != null && e.Language != "HTML") return e.Language;
            string language = Host.ActiveDocument?.LanguageID;
            return language == "HTML" ? "JavaScript" : language;
        }

        public string GenerateElement(LanguageElement element) => Generator.Element(element);
        /// <summary>
        /// The languageID argument is ignored here, so the generated text is the same whichever
        /// language is asked for.
        /// </summary>
        public string GenerateElement(LanguageElement element, string languageID) => Generator.Element(element);
        public string GenerateExpressionCode(LanguageElement expression) => Generator.Expression(expression);
        public TypeReferenceExpression GetObjectTypeReferenceExpression() => new TypeReferenceExpression("object");
        public ElementBuilder GetActiveElementBuilder() => new ElementBuilder();
    }

    public class SourceService
    {
        public void ParseIfTextChanged() => Host.ParseIfTextChanged();
        public LanguageElement GetNodeAt(SourcePoint point) => Host.ElementAt(Host.ActiveDocument, point);
        public TypeDeclaration ActiveType
        {
            get
            {
                LanguageElement element = GetNodeAt(Host.ActiveDocument?.Caret ?? SourcePoint.Empty);
                return element as TypeDeclaration ?? element?.GetParentClassInterfaceStructOrModule() as TypeDeclaration;
            }
        }
        public LanguageElement ActiveClassInterfaceStructOrModule => ActiveType;

        /// <summary>The first word of the element's range.</summary>
        public SourceRange GetStartWordRange(LanguageElement element)
        {
            string line = element.Document?.GetLine(element.Range.Start.Line) ?? string.Empty;
            int end = element.Range.Start.Offset;
            while (end <= line.Length && (char.IsLetterOrDigit(line[end - 1]) || line[end - 1] == '_'))
                end++;
            return new SourceRange(element.Range.Start, new SourcePoint(element.Range.Start.Line, end));
        }
    }

    public class ContentService
    {
        /// <summary>The provider is registered and offered in the element's language.</summary>
        public bool IsAvailable(CodeProvider provider, LanguageElement element) =>
            Host.Providers.Contains(provider) && provider.IsOffered(CodeRush.Language.GetLanguageID(element));
    }

    public class StrUtilService
    {
        public string RemoveLastLineTerminator(string text) =>
            text.EndsWith("\r\n") ? text.Substring(0, text.Length - 2) : text.EndsWith("\n") ? text.Substring(0, text.Length - 1) : text;
        public string AddLineTerminatorIfNecessery(string text) => text.EndsWith("\n") ? text : text + "\r\n";
        public void RemoveTagsForPreview(ref string text) { text = TextCommands.Remove(text); }
    }

    public class TextExpansionService
    {
        /// <summary>Inserts the text without its markers, puts the caret at the Caret marker and
        /// returns the range of the inserted text.</summary>
        public SourceRange Insert(TextDocument document, SourcePoint point, string text, bool b1, bool b2)
        {
            text = document.ToDocumentTerminators(text);
            int caret = text.IndexOf(TextCommands.Caret, StringComparison.Ordinal);
            int start = document.GetIndex(point);
            SourceRange range = document.InsertText(point, TextCommands.Remove(text));
            if (caret >= 0)
                document.Caret = document.GetPoint(start + TextCommands.Remove(text.Substring(0, caret)).Length);
            return range;
        }
    }

    public class FileService
    {
        /// <summary>Applies the changes to the documents their paths name, later ranges first.</summary>
        public void ApplyChanges(FileChangeCollection changes, bool b)
        {
            foreach (FileChange change in changes.OrderByDescending(c => c.Range.Start).ThenByDescending(c => c.Range.End))
                Host.Documents.FirstOrDefault(d => d.FilePath == change.Path)?.SetText(change.Range, change.Text);
        }
    }

    public class UndoStackService
    {
        public List<string> Actions { get; } = new List<string>();
        public void BeginUpdate(string name) => Actions.Add(name);
        /// <summary>
        /// Empty here, and BeginUpdate only records the name; the real undo stack groups the edits
        /// between the two calls into one undo step.
        /// </summary>
        public void EndUpdate() { }
    }

    public class DocumentService
    {
        public TextDocument ActiveTextDocument => Host.ActiveDocument;
    }

    public class TextViewService
    {
        public TextView Active => Host.ActiveDocument?.ActiveView;
    }

    public class MarkerService
    {
        public List<SourcePoint> Dropped { get; } = new List<SourcePoint>();
        /// <summary>
        /// Only records the point here; the style and other arguments are ignored and no marker
        /// appears in any editor.
        /// </summary>
        public void Drop(TextDocument document, SourcePoint point, MarkerStyle style, int i, bool b1, bool b2) => Dropped.Add(point);
    }

    public class StringService
    {
        public string Get(string key, string argument)
        {
            if (string.IsNullOrEmpty(argument)) return argument;
            if (key == "PropertyNameFromField")
            {
                string name = argument.StartsWith("m_") ? argument.Substring(2) : argument.StartsWith("_") ? argument.Substring(1) : argument;
                return name.Length == 0 ? argument : char.ToUpperInvariant(name[0]) + name.Substring(1);
            }
            if (key == "FormatLocalName")
                return char.ToLowerInvariant(argument[0]) + argument.Substring(1);
            return argument;
        }
    }

    public class CodeStyleService
    {
        /// <summary>
        /// Fixed values here; the real service takes both from the user's code-style settings.
        /// </summary>
        public MemberVisibility ScopeProperty => MemberVisibility.Public;
        public MemberVisibility ScopeField => MemberVisibility.Private;
    }

    public class XPOService
    {
        public bool IsPersistent(TypeDeclaration type) =>
            type != null && type.Attributes.Any(a => a.Name == "Persistent" || a.Name == "PersistentAttribute");
    }

    public class OptionsService
    {
        public DecoupledStorage GetStorage(string category, string page) => new DecoupledStorage(category, page);
    }

    public class ResourceService
    {
        /// <summary>
        /// A blank 16 by 16 bitmap here, not the real icon.
        /// </summary>
        public Bitmap VisualStudioIcon => new Bitmap(16, 16);
    }
}
