/*
 * Offers a JavaScript action that rewrites an IdentityEquality or Inequality operator inside an if
 * condition as ValueEquality or ValueInequality. CheckAvailability decides whether the action is
 * offered. Preview and apply each locate a binary operator expression from the active code and
 * build one replacement through GetChanges, so the preview shows the text that apply writes.
 */
using System;
using System.ComponentModel;

using DevExpress.CodeRush.StructuralParser;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.Refactor.Core;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.Core.Replacement;

namespace Refactor_Declarations {
    public partial class ShadyBinaryOperatorPlugIn : StandardPlugIn {
        // DXCore-generated code...
        #region Constructor
        public ShadyBinaryOperatorPlugIn() {
            InitializeComponent();
        }
        #endregion

        #region InitializePlugIn
        public override void InitializePlugIn() {
            base.InitializePlugIn();
            // Overwrites the designer's description and hint with UI text and adds two
            // solved-issue names. This needs the provider that InitializeComponent created in the
            // constructor.
            LoadUserInterfaceText();
        }
        #endregion
        #region FinalizePlugIn
        public override void FinalizePlugIn() {
            base.FinalizePlugIn();
        }
        #endregion

        private delegate bool OperatorCheck(IBinaryOperatorExpression expr);

        private void LoadUserInterfaceText() {
            this.rpRemoveComparisonOperator.Description = UI.RemoveValueComparisonOperator.Description;
            this.rpRemoveComparisonOperator.DisplayName = UI.RemoveValueComparisonOperator.Name;
            this.rpRemoveComparisonOperator.ActionHintText = UI.RemoveValueComparisonOperator.ActionHintText;
            this.rpRemoveComparisonOperator.SolvedIssues.Add("Suspicious equal to operation usage");
            this.rpRemoveComparisonOperator.SolvedIssues.Add("Suspicious unequal to operation usage");
        }

        /// <summary>
        /// Returns the element itself, else its nearest enclosing binary expression, else null. In
        /// x &amp;&amp; y === z with the element x, the match is the &amp;&amp; expression, which
        /// then fails the operator checks.
        /// </summary>
        private IBinaryOperatorExpression GetBinaryOperatorExpression(LanguageElement element) {
            if (element == null) {
                return null;
            }
            if (element is IBinaryOperatorExpression) {
                return (IBinaryOperatorExpression)element;
            }
            return element.GetParent(LanguageElementType.BinaryOperatorExpression) as IBinaryOperatorExpression;
        }

        /// <summary>
        /// Both operator checks return false for null, so they can take an unresolved lookup
        /// directly.
        /// </summary>
        private bool CheckEqualityOperator(IBinaryOperatorExpression expr) {
            return expr != null && expr.BinaryOperator == BinaryOperatorType.IdentityEquality;
        }

        private bool CheckInequalityOperator(IBinaryOperatorExpression expr) {
            return expr != null && expr.BinaryOperator == BinaryOperatorType.Inequality;
        }

        /// <summary>
        /// Takes the nearest enclosing if and requires its condition to be the expression or to
        /// contain it. For a === b inside the if's braces the if is found, but the condition does
        /// not contain the expression, so the result is false.
        /// </summary>
        private bool CheckOperatorLocation(IBinaryOperatorExpression expr) {
            IIfStatement ifStatement = expr
                .GetParent(LanguageElementType.IfStatement)
                as IIfStatement;
            return ifStatement != null &&
                ifStatement.Condition != null &&
                (expr == ifStatement.Condition ||
                    expr.IsParentedBy(ifStatement.Condition));
        }

        /// <summary>
        /// Availability needs four things in order: an element, a binary expression in JavaScript,
        /// an IdentityEquality (===) or Inequality (!==) operator, and a place in an if condition.
        /// </summary>
        private bool CheckAvailability(LanguageElement element) {
            if (element == null) {
                return false;
            }
            IBinaryOperatorExpression expr = GetBinaryOperatorExpression(element);
            // The language handler also admits HTML, but only expressions for which InJavaScript
            // holds pass this check.
            if (expr == null || !expr.InJavaScript()) {
                return false;
            }
            if (!CheckEqualityOperator(expr) && !CheckInequalityOperator(expr)) {
                return false;
            }
            return CheckOperatorLocation(expr);
        }

        private FileChangeCollection GetChanges(TextDocument document,
            IBinaryOperatorExpression expr) {
            FileChangeCollection result = new FileChangeCollection();
            // Every exit returns this collection, empty when an input or the source file does not
            // resolve, so callers never receive null.
            if (document == null || expr == null) {
                return result;
            }
            SourceFile sourceGraph = document.FileNode as SourceFile;
            BinaryOperatorExpression literal = expr.ToLanguageElement() as BinaryOperatorExpression;
            if (literal == null || sourceGraph == null) {
                return result;
            }
            // Only the clone is edited, so the parsed tree keeps its node. An IdentityEquality
            // clone becomes ValueEquality, is rendered in the source's language, and replaces
            // exactly the original expression's range, leaving the rest of the condition
            // untouched.
            BinaryOperatorExpression copy = literal.Clone() as BinaryOperatorExpression;
            if (copy.BinaryOperator == BinaryOperatorType.IdentityEquality) {
                copy.BinaryOperator = BinaryOperatorType.ValueEquality;
            } else if (copy.BinaryOperator == BinaryOperatorType.Inequality) {
                copy.BinaryOperator = BinaryOperatorType.ValueInequality;
            }
            string languageID = CodeRush.Language.GetLanguageID(literal);
            string newContent = CodeRush.Language.GenerateElement(copy, languageID);
            FileChange change = new FileChange(sourceGraph.FilePath, literal.Range,
                newContent);
            result.Add(change);
            return result;
        }

        private void PreviewChanges(PrepareContentPreviewEventArgs ea) {
            FileChangeCollection changes = GetChanges(ea.TextDocument,
                GetBinaryOperatorExpression(ea.CodeActive));
            if (changes != null) {
                ea.AddPreviewForChanges(changes);
            }
        }

        /// <summary>
        /// Builds the changes again from the active code at apply time instead of reusing the
        /// preview's changes.
        /// </summary>
        private void ApplyChanges(ApplyContentEventArgs ea) {
            FileChangeCollection changes = GetChanges(ea.TextDocument,
                GetBinaryOperatorExpression(ea.CodeActive));
            if (changes != null) {
                CodeRush.File.ApplyChanges(changes, false);
            }
        }
    }
}
