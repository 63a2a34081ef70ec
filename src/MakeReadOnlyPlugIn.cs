/*
 * Offers a CodeRush refactoring that rewrites the variable declaration under the caret, or whose
 * name is exactly selected, as a read-only declaration. The availability check, the preview and
 * the apply step each resolve the active variable on their own. The preview and apply step share
 * GetNewVariableCode, so the preview text matches what gets inserted. Apply deletes the old
 * declaration's text and inserts the regenerated code as a text expansion at the old start point.
 */
using System;
using System.ComponentModel;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.CodeRush.StructuralParser;
using DevExpress.Refactor.Core;

namespace Refactor_Declarations
{
    public partial class MakeReadOnlyPlugIn : StandardPlugIn
    {
        #region Generated Code

        public MakeReadOnlyPlugIn()
        {
            InitializeComponent();

            // This must come after InitializeComponent, because the designer code resets
            // CodeIssueMessage to null.
            rpMakeReadOnly.CodeIssueMessage = "Field can be read-only";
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
        private RefactoringProvider rpMakeReadOnly;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MakeReadOnlyPlugIn));
            rpMakeReadOnly = new DevExpress.Refactor.Core.RefactoringProvider(components);
            ((System.ComponentModel.ISupportInitialize)(rpMakeReadOnly)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // rpMakeReadOnly
            // 
            rpMakeReadOnly.ActionHintText = "";
            rpMakeReadOnly.AutoActivate = true;
            rpMakeReadOnly.AutoUndo = true;
            rpMakeReadOnly.CodeIssueMessage = null;
            rpMakeReadOnly.Description = "Makes field read-only.";
            rpMakeReadOnly.Image = ((System.Drawing.Bitmap)(resources.GetObject("rpMakeReadOnly.Image")));
            rpMakeReadOnly.NeedsSelection = false;
            rpMakeReadOnly.ProviderName = "Make Read-only";
            rpMakeReadOnly.Register = true;
            rpMakeReadOnly.SupportsAsyncMode = false;
            rpMakeReadOnly.Apply += new DevExpress.Refactor.Core.ApplyRefactoringEventHandler(rpMakeReadOnly_Apply);
            rpMakeReadOnly.CheckAvailability += new DevExpress.Refactor.Core.CheckAvailabilityEventHandler(rpMakeReadOnly_CheckAvailability);
            rpMakeReadOnly.PreparePreview += new PrepareRefactoringPreviewEventHandler(rpMakeReadOnly_PreparePreview);
            ((System.ComponentModel.ISupportInitialize)(rpMakeReadOnly)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
        #endregion
        #endregion

        #region InitializePlugIn & FinalizePlugIn
        public override void InitializePlugIn()
        {
            // Always call the base.
            base.InitializePlugIn();
        }

        public override void FinalizePlugIn()
        {
            // Always call the base.
            base.FinalizePlugIn();
        }
        #endregion

        private bool IsValidSelection(Variable variable, bool selectionExists, SourceRange selectionRange, SourcePoint caret)
        {
            if (variable == null) return false;
            SourceRange nameRange = variable.NameRange;
            // With a selection, the provider is offered only when the selection equals the name
            // range exactly; selecting part of the name or extra text around it fails. Without a
            // selection, the caret only has to fall inside the name.
            if (selectionExists) return nameRange == selectionRange;
            return nameRange.Contains(caret);
        }

        private string GetNewVariableCode(Variable variable)
        {
            Variable newVariable = variable.Clone() as Variable;
            newVariable.IsReadOnly = true;
            // The caret text command placed before the name makes the expansion insertion in Apply
            // leave the caret at the name. The preview strips it again with RemoveTagsForPreview.
            newVariable.Name = DevExpress.DXCore.Constants.TextCommands.Caret + variable.Name;
            // An original declaration with no explicit visibility keeps Default visibility on the
            // regenerated element.
            if (variable.IsDefaultVisibility)
                newVariable.Visibility = MemberVisibility.Default;
            string generatedCode = CodeRush.Language.GenerateElement(newVariable);
            // The trailing terminator is dropped so the generated text replaces exactly the
            // deleted declaration range.
            return CodeRush.StrUtil.RemoveLastLineTerminator(generatedCode);
        }

        private void rpMakeReadOnly_CheckAvailability(object sender, CheckContentAvailabilityEventArgs ea)
        {
            Variable variable = ea.Element.GetActiveVariable();
            if (variable == null) return;
            // Variables that are part of a declaration list are not offered.
            if (variable.IsInDeclarationList) return;
            if (!IsValidSelection(variable, ea.SelectionExists, ea.SelectionRange, ea.Caret)) return;
            ea.Available = CodeRush.Content.IsAvailable(rpMakeReadOnly, variable);
        }

        private void rpMakeReadOnly_Apply(object sender, ApplyContentEventArgs ea)
        {
            Variable variable = ea.Element.GetActiveVariable();
            if (variable == null) return;
            string newVariableCode = GetNewVariableCode(variable);
            // The range is cloned before DeleteText, so the insertion point comes from the saved
            // copy and not from the variable's own range after the text changes.
            SourceRange range = variable.Range.Clone();
            ea.TextDocument.DeleteText(range);
            CodeRush.TextExpansions.Insert(ea.TextDocument, range.Start, newVariableCode, false, true);
        }

        private void rpMakeReadOnly_PreparePreview(object sender, PrepareContentPreviewEventArgs ea)
        {
            Variable variable = ea.Element.GetActiveVariable();
            if (variable == null) return;
            SourceRange range = variable.Range;
            string newVariableCode = GetNewVariableCode(variable);
            CodeRush.StrUtil.RemoveTagsForPreview(ref newVariableCode);
            // The old declaration is shown struck through, and the new code is previewed at the
            // same start point.
            ea.AddStrikethrough(range);
            ea.AddCodePreview(range.Start, newVariableCode);
        }
    }
}
