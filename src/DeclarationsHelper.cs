using System;
using System.Collections.Generic;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.StructuralParser;

namespace Refactor_Declarations
{
    /// <summary>
    /// Shared helpers for the declaration refactorings: finding the active variable, the points
    /// where a new member goes, and rewriting a field's visibility.
    /// </summary>
    public static class DeclarationsHelper
    {
        static readonly string[] VisibilityWords = { "public", "private", "protected", "internal" };

        /// <summary>
        /// The end of the field's declaration; EncapsulateFieldPlugIn sets it before asking for the
        /// point below the field, and ConvertFieldDeclaration sets it to the rewritten field's end.
        /// </summary>
        public static SourcePoint FieldEndPoint { get; set; }

        /// <summary>
        /// The name of the field that ConvertFieldDeclaration rewrote last.
        /// </summary>
        public static string FieldName { get; private set; }

        /// <summary>
        /// The element itself when it is a Variable, else its nearest Variable ancestor, else null.
        /// </summary>
        public static Variable GetActiveVariable(this LanguageElement element)
        {
            for (LanguageElement current = element; current != null; current = current.Parent)
            {
                Variable variable = current as Variable;
                if (variable != null)
                    return variable;
            }
            return null;
        }

        /// <summary>
        /// The top of the field's type: column 1 of the line after the type's opening brace.
        /// </summary>
        public static SourcePoint GetPositionPointType(Variable variable)
        {
            LanguageElement type = variable.GetParentClassInterfaceStructOrModule();
            TextDocument document = (TextDocument)variable.Document;
            if (type == null || document == null)
                return SourcePoint.Empty;
            int line = type.NameRange.End.Line;
            int offset = type.NameRange.End.Offset;
            while (line <= type.Range.End.Line)
            {
                string text = document.GetLine(line);
                if (offset <= text.Length && text.IndexOf('{', offset - 1) >= 0)
                    return new SourcePoint(line + 1, 1);
                line++;
                offset = 1;
            }
            return SourcePoint.Empty;
        }

        /// <summary>
        /// The end of the line that holds FieldEndPoint.
        /// </summary>
        public static SourcePoint GetPositionPointBelow(Variable variable)
        {
            TextDocument document = (TextDocument)variable.Document;
            if (document == null || FieldEndPoint == SourcePoint.Empty)
                return SourcePoint.Empty;
            return new SourcePoint(FieldEndPoint.Line, document.GetLine(FieldEndPoint.Line).Length + 1);
        }

        /// <summary>
        /// Rewrites the modifiers of the field's declaration with the given visibility, keeping the
        /// others, and sets FieldName and FieldEndPoint to the rewritten field's name and end.
        /// </summary>
        public static void ConvertFieldDeclaration(Variable variable, MemberVisibility visibility, bool renameField)
        {
            TextDocument document = (TextDocument)variable.Document;
            SourceRange modifiersRange = new SourceRange(variable.Range.Start, variable.TypeRange.Start);
            string oldModifiers = document.GetText(modifiersRange);
            List<string> words = new List<string>();
            if (visibility == MemberVisibility.ProtectedInternal)
                words.Add("protected internal");
            else if (visibility != MemberVisibility.Default)
                words.Add(visibility.ToString().ToLowerInvariant());
            foreach (string word in oldModifiers.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                if (Array.IndexOf(VisibilityWords, word) < 0)
                    words.Add(word);
            string newModifiers = words.Count > 0 ? string.Join(" ", words.ToArray()) + " " : string.Empty;
            SourcePoint end = variable.GetLastVariableFromList().Range.End;
            document.SetText(modifiersRange, newModifiers);
            if (end.Line == modifiersRange.Start.Line)
                end.Offset += newModifiers.Length - oldModifiers.Length;
            FieldName = variable.Name;
            FieldEndPoint = end;
        }
    }
}
