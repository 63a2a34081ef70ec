/*
 * Offers a CodeRush refactoring for HTML and JavaScript that merges repeated local declarations of
 * the same name, keeping the earliest and stripping the others. CheckAvailability accepts only
 * parameters and local variable statements that ScriptScopeModel considers suitable and reports as
 * duplicated. GetChanges drives both Apply and the preview. It asks ScriptScopeModel for the equal
 * declarations, works out a deletion range for each, drops the earliest one and turns the rest
 * into empty-text file changes. A duplicate with an initializer loses only the part before its
 * name, so it becomes a plain assignment; other duplicates lose their first range, widened to the
 * whole line when nothing else is on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.Core.Replacement;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.CodeRush.StructuralParser;
using DevExpress.Refactor.Core;

namespace Refactor_Declarations
{
    public class MergeDuplicateLocalDeclarationsPlugIn : StandardPlugIn
    {
        #region Generated Code

        public MergeDuplicateLocalDeclarationsPlugIn()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required by the Component Designer.
        /// Do not modify the following code.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Required by the Component Designer.
        /// Do not modify the following code.
        /// </summary>
        private RefactoringProvider rpMergeDeclarations;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MergeDuplicateLocalDeclarationsPlugIn));
            rpMergeDeclarations = new DevExpress.Refactor.Core.RefactoringProvider(components);
            ((System.ComponentModel.ISupportInitialize)(rpMergeDeclarations)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // rpMergeDeclarations
            // 
            rpMergeDeclarations.ActionHintText = "Merges duplicate variabler declarations";
            rpMergeDeclarations.AutoActivate = true;
            rpMergeDeclarations.AutoUndo = false;
            rpMergeDeclarations.CodeIssueMessage = null;
            rpMergeDeclarations.Description = "Merges duplicate variabler declarations";
            rpMergeDeclarations.Image = ((System.Drawing.Bitmap)(resources.GetObject("rpMergeDeclarations.Image")));
            rpMergeDeclarations.NeedsSelection = false;
            rpMergeDeclarations.ProviderName = "Merges Duplicate Variabler Declarations";
            rpMergeDeclarations.Register = true;
            rpMergeDeclarations.SupportsAsyncMode = false;
            rpMergeDeclarations.CheckAvailability += new DevExpress.Refactor.Core.CheckAvailabilityEventHandler(rpMergeDeclarations_CheckAvailability);
            rpMergeDeclarations.LanguageSupported += new DevExpress.CodeRush.Core.LanguageSupportedEventHandler(rpMergeDeclarations_LanguageSupported);
            rpMergeDeclarations.Apply += new DevExpress.Refactor.Core.ApplyRefactoringEventHandler(rpMergeDeclarations_Apply);
            rpMergeDeclarations.PreparePreview += new DevExpress.Refactor.Core.PrepareRefactoringPreviewEventHandler(rpMergeDeclarations_PreparePreview);
            rpMergeDeclarations.HidePreview += new DevExpress.Refactor.Core.HideRefactoringPreviewEventHandler(rpMergeDeclarations_HidePreview);
            ((System.ComponentModel.ISupportInitialize)(rpMergeDeclarations)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
        #endregion
        #endregion

        #region InitializePlugIn & FinalizePlugIn
        public override void InitializePlugIn()
        {
            // Always call the base.
            base.InitializePlugIn();

            // Replaces the designer's hard-coded strings with the shared UI texts and registers
            // the code issue that this provider resolves.
            LoadUserInterfaceText();
        }

        private void LoadUserInterfaceText()
        {
            rpMergeDeclarations.Description = DevExpress.Refactor.Core.UI.MergeDuplicateLocalDeclarations.Description;
            rpMergeDeclarations.DisplayName = DevExpress.Refactor.Core.UI.MergeDuplicateLocalDeclarations.Name;
            rpMergeDeclarations.ActionHintText = DevExpress.Refactor.Core.UI.MergeDuplicateLocalDeclarations.ActionHintText;
            rpMergeDeclarations.SolvedIssues.Add("Duplicate local declaration");
        }

        public override void FinalizePlugIn()
        {
            // Always call the base.
            base.FinalizePlugIn();
        }
        #endregion

        /// <summary>
        /// Returns the span from the type, or from the declaration's first range when Type is null,
        /// up to the start of the name. For example, if FirstRange of `var x = 5;` starts at `var`,
        /// the span covers `var `, leaving `x = 5;` behind.
        /// </summary>
        private SourceRange GetMemberTypeRange(IVariableDeclarationStatement declaration)
        {
            if (declaration == null)
                return SourceRange.Empty;
            if (declaration.Type != null)
                return new SourceRange(declaration.Type.FirstNameRange.Start, declaration.FirstNameRange.Start);
            return new SourceRange(declaration.FirstRange.Start, declaration.FirstNameRange.Start);
        }

        /// <summary>
        /// When the trimmed text of the range's end line equals the trimmed deleted text, the range
        /// is widened from column 1 of that line to column 1 of the next, so the line break goes
        /// too. An empty line or any other content on the line leaves the range unchanged.
        /// </summary>
        private SourceRange ExtendDeletionRange(TextDocument document, SourceRange rangeToDelete)
        {
            string deletionTextTrimmed = document.GetText(rangeToDelete).Trim();
            string lineTextTrimmed = document.GetLine(rangeToDelete.End.Line).Trim();
            bool onTheSameLine = !(string.IsNullOrEmpty(lineTextTrimmed) || string.Compare(lineTextTrimmed, deletionTextTrimmed) != 0);
            if (!onTheSameLine) return rangeToDelete;
            SourceRange lineRange = document.GetLineRange(rangeToDelete.End.Line);
            return new SourceRange(lineRange.Start.Line, 1, lineRange.Start.Line + 1, 1);
        }

        private SourceRange GetRangeToDelete(TextDocument document, ILocalDeclaration declaration)
        {
            if (document == null || declaration == null) return SourceRange.Empty;
            // Check if type can be deleted with this 
            if (declaration is IVariableDeclarationStatement && ((IVariableDeclarationStatement)declaration).Expression != null)
                return GetMemberTypeRange((IVariableDeclarationStatement)declaration);
            // Process other local declaration types
            SourceRange firstRange = declaration.FirstRange;
            // An empty range means there is nothing to delete, and GetRangesToDelete skips that
            // declaration.
            if (firstRange.IsEmpty) return SourceRange.Empty;
            return ExtendDeletionRange(document, firstRange);
        }

        private SourceRange[] GetRangesToDelete(TextDocument document, ILocalDeclaration declaration)
        {
            if (declaration == null) return new SourceRange[] { };
            // A null result yields an empty array rather than null, so GetChanges then builds an
            // empty change collection.
            ILocalDeclaration[] equalDeclarations = ScriptScopeModel.Instance.GetEqualLocalDeclarations(declaration);
            if (equalDeclarations == null) return new SourceRange[] { };
            SourceRange therangeToKeep = SourceRange.Empty;
            List<SourceRange> usedRanges = new List<SourceRange>();
            foreach (ILocalDeclaration localElement in equalDeclarations)
            {
                if (localElement == null) continue;
                // An element that does not convert to an ILocalDeclaration becomes null here and
                // gets an empty range, which the next check skips.
                ILocalDeclaration localDeclaration = localElement.ToLanguageElement() as ILocalDeclaration;
                SourceRange rangeToDelete = GetRangeToDelete(document, localDeclaration);
                if (rangeToDelete.IsEmpty) continue;
                if (therangeToKeep.IsEmpty || rangeToDelete.StartsBefore(therangeToKeep.Start.Line, therangeToKeep.Start.Offset))
                    therangeToKeep = rangeToDelete;
                usedRanges.Add(rangeToDelete);
            }
            if (!therangeToKeep.IsEmpty)
                usedRanges.Remove(therangeToKeep);
            return usedRanges.ToArray();
        }

        private FileChangeCollection GetChanges(TextDocument document, ILocalDeclaration declaration)
        {
            if (document == null || declaration == null) return null;
            // Changes are keyed by file path, so a document without a SourceFile node produces no
            // changes.
            SourceFile file = document.FileNode as SourceFile;
            if (file == null) return null;
            SourceRange[] rangesToDelete = GetRangesToDelete(document, declaration);
            if (rangesToDelete == null) return null;
            FileChangeCollection result = new FileChangeCollection();
            foreach (SourceRange range in rangesToDelete)
                result.Add(new FileChange(file.FilePath, range, string.Empty));
            return result;
        }

        private void rpMergeDeclarations_LanguageSupported(LanguageSupportedEventArgs ea)
        {
            // Handled is set to true only for HTML and JavaScript, which limits the provider to
            // those languages.
            ea.Handled = ea.LanguageID == "HTML" || ea.LanguageID == "JavaScript";
        }

        private void rpMergeDeclarations_CheckAvailability(object sender, CheckContentAvailabilityEventArgs ea)
        {
            ILocalDeclaration declaration = ea.CodeActive as ILocalDeclaration;
            if (declaration == null) return;
            // Only parameters and variable statements flagged IsLocal go on to the scope checks.
            if (!(declaration is IParameterElement) && !(declaration is IVariableDeclarationStatement && ((IVariableDeclarationStatement)declaration).IsLocal))
                return;
            if (declaration == null || !ScriptScopeModel.IsSuitableUsage(declaration)) return;
            // Availability is left false unless ScriptScopeModel reports a duplicate of this
            // declaration.
            ea.Available = ScriptScopeModel.Instance.HasDuplicateLocalDeclaration(declaration);
        }

        private void rpMergeDeclarations_Apply(object sender, ApplyContentEventArgs ea)
        {
            // Apply recomputes the same changes the preview showed, rather than reusing them, and
            // then applies all deletions in one call.
            FileChangeCollection fileChanges = GetChanges(ea.TextDocument, ea.CodeActive as ILocalDeclaration);
            if (fileChanges == null) return;
            CodeRush.File.ApplyChanges(fileChanges, true);
        }

        private void rpMergeDeclarations_PreparePreview(object sender, PrepareContentPreviewEventArgs ea)
        {
            FileChangeCollection fileChanges = GetChanges(ea.TextDocument, ea.CodeActive as ILocalDeclaration);
            if (fileChanges == null) return;
            // The preview is drawn directly from the computed file changes.
            ea.AddPreviewForChanges(fileChanges);
        }

        /// <summary>
        /// Nothing is cleaned up here.
        /// </summary>
        private void rpMergeDeclarations_HidePreview(object sender, HideContentPreviewEventArgs ea)
        {
        }
    }
}
