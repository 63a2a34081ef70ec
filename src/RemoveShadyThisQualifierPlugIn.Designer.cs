using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.Core.Replacement;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.CodeRush.StructuralParser;
using DevExpress.Refactor.Core;

namespace Refactor_Declarations {
    public class RemoveShadyThisQualifierPlugIn : StandardPlugIn {
        private IContainer components;
        private DevExpress.CodeRush.Core.CodeProvider rpRemoveShadyThisQualifier;

        public override void InitializePlugIn() {
            base.InitializePlugIn();
            LoadUserInterfaceText();
        }

        private void LoadUserInterfaceText() {
            this.rpRemoveShadyThisQualifier.Description = DevExpress.Refactor.Core.UI.RemoveSuspiciousThisQualifier.Description;
            this.rpRemoveShadyThisQualifier.DisplayName = DevExpress.Refactor.Core.UI.RemoveSuspiciousThisQualifier.Name;
            this.rpRemoveShadyThisQualifier.ActionHintText = DevExpress.Refactor.Core.UI.RemoveSuspiciousThisQualifier.ActionHintText;
            this.rpRemoveShadyThisQualifier.SolvedIssues.Add("Suspicious use of “this” qualifier");
        }

        public override void FinalizePlugIn() {
            base.FinalizePlugIn();
        }

        string GetNewDeclaration(string localName, IExpression expression) {
            ImplicitVariable localVariable = new ImplicitVariable(localName);
            DevExpress.CodeRush.StructuralParser.Expression expressionClone = expression.ToLanguageElement() as DevExpress.CodeRush.StructuralParser.Expression;
            if (expressionClone != null)
                localVariable.Expression = expressionClone.Clone() as DevExpress.CodeRush.StructuralParser.Expression;
            string newDeclarationText = CodeRush.Language.GenerateElement(localVariable);
            return newDeclarationText;
        }

        string GetNewLocalName(IElement scope, IElement declaration) {
            string localName = CodeRush.Strings.Get("FormatLocalName", declaration.Name);
            localName = NameCollision.GetUniqueNameInsideScope(scope, localName);
            return localName;
        }

        bool StartsAfter(TextPoint first, TextPoint second) {
            if (first.Line < second.Line)
                return false;
            if (first.Line > second.Line)
                return true;
            return first.Offset >= second.Offset;
        }

        bool IsStatementOrVariable(IElement element) {
            return element != null && (element is IStatement || element is IBaseVariable);
        }

        SourceRange GetRange(IElement lite) {
            if (lite == null)
                return SourceRange.Empty;
            LanguageElement element = lite.ToLanguageElement();
            if (element != null)
                return element.Range;
            if (lite is IHtmlScriptDefinition)
                return ((IHtmlScriptDefinition)lite).CodeRange;
            SourceRange nameRange = lite.FirstRange;
            if (!nameRange.IsEmpty)
                return nameRange;
            return lite.FirstNameRange;
        }

        SourceRange GetCompleteRange(IElement element) {
            if (element == null)
                return SourceRange.Empty;
            if (element is IStatement)
                return GetRange(element);
            IElement container = element.GetParentStatementOrVariable();
            if (container == null)
                return GetRange(element);
            return GetRange(container);
        }

        SourcePoint GetNewDeclarationPoint(IElement outerScope, IElement innerScope) {
            if (outerScope == null && innerScope == null)
                return SourcePoint.Empty;
            if (outerScope == null)
                return GetCompleteRange(innerScope).Start;

            IElement scope = outerScope;
            IEnumerable<IElement> enumerator = SourceModelUtils.GetElementEnumerator(scope, new ElementTypeFilter(typeof(IQualifiedElementReferenceExpression), typeof(IImplicitVariable)));
            IElement candidate = null;
            foreach (IElement element in enumerator) {
                IElement currentScope = ScriptScopeModel.Instance.GetScope(element);
                if (currentScope != null && innerScope.IsParentedBy(currentScope)) {
                    if (element is IQualifiedElementReferenceExpression) {
                        IQualifiedElementReferenceExpression r = (IQualifiedElementReferenceExpression)element;
                        if (r.Source == null || !(r.Source is IThisReferenceExpression))
                            continue;
                        IAssignmentStatement assignStatement = r.Parent as IAssignmentStatement;
                        if (assignStatement == null || assignStatement.LeftSide != r || (assignStatement.Expression != null && (innerScope.IsParentedBy(assignStatement.Expression) || innerScope == assignStatement.Expression)))
                            continue;
                    }

                    if (element is IImplicitVariable) {
                        IImplicitVariable v = (IImplicitVariable)element;
                        if (v.Expression != null && (innerScope.IsParentedBy(v.Expression) || innerScope == v.Expression))
                            continue;
                    }

                    if (StartsAfter(GetRange(element).Start, GetRange(innerScope).Start)) {
                        break;
                    }
                    if (candidate == null || StartsAfter(GetRange(element).Start, GetRange(candidate).Start)) {
                        candidate = element;
                    }
                }
            }
            if (candidate == null)
                return GetCompleteRange(innerScope).Start;
            SourcePoint endPoint = GetCompleteRange(candidate).End;
            return new SourcePoint(endPoint.Line + 1, 1);
        }

        void AddChangesForNewDeclaration(FileChangeCollection changes, SourcePoint insertionPoint, string file, string localName, IExpression expression) {
            string newCode = GetNewDeclaration(localName, expression);
            newCode = CodeRush.StrUtil.AddLineTerminatorIfNecessery(newCode);
            FileChange change = new FileChange(file, insertionPoint, newCode);
            changes.Add(change);
        }

        void AddChangesForReferences(FileChangeCollection changes, IElement scope, IElement oldDeclaration, string file, string newDeclarationName) {
            IEnumerable<IElement> enumerator = SourceModelUtils.GetElementEnumerator(scope, new ElementTypeFilter(typeof(IQualifiedElementReferenceExpression)));
            foreach (IQualifiedElementReferenceExpression element in enumerator) {
                if (element != null && element.Source != null && element.Source is IThisReferenceExpression && SourceModelUtils.NamesMatch(element.Name, oldDeclaration.Name, true)) {
                    IElement productiveScope = ScriptScopeModel.Instance.GetScope(element);
                    if (productiveScope != null && productiveScope != null && productiveScope == scope) {
                        LanguageElement lang = element.ToLanguageElement();
                        if (lang != null) {
                            FileChange change = new FileChange(file, lang.Range, newDeclarationName);
                            changes.Add(change);
                        }
                    }
                }
            }
        }
        void GetDataForChange(IQualifiedElementReferenceExpression expression, out IElement activeScopeElement, out IElement nearestContextUsageScopeElement, out IElement nearestContextUsageElement) {
            activeScopeElement = null;
            nearestContextUsageScopeElement = null;
            nearestContextUsageElement = null;

            IElement currentScopeElement = ScriptScopeModel.Instance.GetScope(expression);
            IElement nearestContextUsage1 = ScriptScopeModel.Instance.GetNearestContextDeclarationInOuterScope(expression);
            if (nearestContextUsage1 == null || currentScopeElement == null)
                return;
            IElement scope = ScriptScopeModel.Instance.GetScope(nearestContextUsage1);
            if (scope == null)
                return;
            activeScopeElement = currentScopeElement;
            nearestContextUsageScopeElement = scope;
            nearestContextUsageElement = nearestContextUsage1;
        }

        FileChangeCollection GetChanges(TextDocument document, IQualifiedElementReferenceExpression expression, out SourceRange formatRange) {
            formatRange = SourceRange.Empty;
            FileChangeCollection changes = new FileChangeCollection();
            if (document == null || expression == null)
                return changes;
            SourceFile file = document.FileNode as SourceFile;
            IElement currentScopeElement, newDeclarationScopeElement, oldDeclarationElement;

            GetDataForChange(expression, out currentScopeElement, out newDeclarationScopeElement, out oldDeclarationElement);
            if (currentScopeElement == null || oldDeclarationElement == null || newDeclarationScopeElement == null)
                return changes;
            formatRange = GetRange(newDeclarationScopeElement);
            string updatedScopedLocalName = GetNewLocalName(newDeclarationScopeElement, oldDeclarationElement);
            SourcePoint newDeclPoint = GetNewDeclarationPoint(newDeclarationScopeElement, currentScopeElement);

            AddChangesForNewDeclaration(changes, newDeclPoint, file.FilePath, updatedScopedLocalName, expression);
            AddChangesForReferences(changes, currentScopeElement, oldDeclarationElement, file.FilePath, updatedScopedLocalName);

            return changes;
        }
        void rpRemoveShadyThisQualifier_LanguageSupported(LanguageSupportedEventArgs ea) {
            ea.Handled = ea.LanguageID == "HTML" || ea.LanguageID == "JavaScript";
        }
        void rpRemoveShadyThisQualifier_CheckAvailability(object sender, CheckContentAvailabilityEventArgs ea) {
            IQualifiedElementReferenceExpression expression = ea.CodeActive as IQualifiedElementReferenceExpression;

            if (expression == null || !ScriptScopeModel.IsSuitableUsage(expression))
                return;

            IThisReferenceExpression thisReference = expression.Source as IThisReferenceExpression;
            if (thisReference == null)
                return;

            if (!ScriptScopeModel.Instance.InInnerFunction(expression))
                return;

            IElement nearestContextUsage = ScriptScopeModel.Instance.GetNearestContextDeclarationInOuterScope(expression);
            ea.Available = nearestContextUsage != null;
        }
        void rpRemoveShadyThisQualifier_Apply(object sender, ApplyContentEventArgs ea) {
            TextDocument document = ea.TextDocument;
            SourceRange formatRange;
            FileChangeCollection changes = GetChanges(ea.TextDocument, ea.CodeActive as IQualifiedElementReferenceExpression, out formatRange);
            if (document == null || changes == null)
                return;
            CodeRush.UndoStack.BeginUpdate(rpRemoveShadyThisQualifier.ProviderName);
            if (!formatRange.IsEmpty)
                formatRange.BindToCode(document);
            try {
                CodeRush.File.ApplyChanges(changes, false);
            } finally {
                if (!formatRange.IsEmpty) {
                    document.Format(formatRange);
                    formatRange.RemoveBinding();
                }
                CodeRush.UndoStack.EndUpdate();
            }
        }
        void rpRemoveShadyThisQualifier_PreparePreview(object sender, PrepareContentPreviewEventArgs ea) {
            SourceRange formatRange;
            FileChangeCollection changes = GetChanges(ea.TextDocument, ea.CodeActive as IQualifiedElementReferenceExpression, out formatRange);
            if (changes != null)
                ea.AddPreviewForChanges(changes);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for DevExpress default constructor
        /// </summary>
        public RemoveShadyThisQualifierPlugIn() {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemoveShadyThisQualifierPlugIn));
            this.rpRemoveShadyThisQualifier = new DevExpress.CodeRush.Core.CodeProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.rpRemoveShadyThisQualifier)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // rpRemoveShadyThisQualifier
            // 
            this.rpRemoveShadyThisQualifier.ActionHintText = "Replace “this” with Local Variable";
            this.rpRemoveShadyThisQualifier.AutoActivate = true;
            this.rpRemoveShadyThisQualifier.AutoUndo = true;
            this.rpRemoveShadyThisQualifier.CodeIssueMessage = null;
            this.rpRemoveShadyThisQualifier.Description = "Replaces the suspicious use of the “this” qualifier in the inner function with a n" +
    "ew local variable declared (and assigned) in the outer scope.";
            this.rpRemoveShadyThisQualifier.Image = ((System.Drawing.Bitmap)(resources.GetObject("rpRemoveShadyThisQualifier.Image")));
            this.rpRemoveShadyThisQualifier.NeedsSelection = false;
            this.rpRemoveShadyThisQualifier.ProviderName = "Replace “this” with Local Variable";
            this.rpRemoveShadyThisQualifier.Register = true;
            this.rpRemoveShadyThisQualifier.RequiresSubMenuChoice = false;
            this.rpRemoveShadyThisQualifier.SupportsAsyncMode = false;
            this.rpRemoveShadyThisQualifier.CheckAvailability += new DevExpress.Refactor.Core.CheckAvailabilityEventHandler(this.rpRemoveShadyThisQualifier_CheckAvailability);
            this.rpRemoveShadyThisQualifier.LanguageSupported += new DevExpress.CodeRush.Core.LanguageSupportedEventHandler(this.rpRemoveShadyThisQualifier_LanguageSupported);
            this.rpRemoveShadyThisQualifier.Apply += new DevExpress.Refactor.Core.ApplyRefactoringEventHandler(this.rpRemoveShadyThisQualifier_Apply);
            this.rpRemoveShadyThisQualifier.PreparePreview += new DevExpress.Refactor.Core.PrepareRefactoringPreviewEventHandler(this.rpRemoveShadyThisQualifier_PreparePreview);
            ((System.ComponentModel.ISupportInitialize)(this.rpRemoveShadyThisQualifier)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

        }

        #endregion
    }
}
