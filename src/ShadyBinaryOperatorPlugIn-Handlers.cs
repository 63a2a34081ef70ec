/*
 * Handles the comparison-operator provider's events. Availability, preview and apply pass straight
 * to the plug-in's shared methods, while the language handler limits the provider to HTML and
 * JavaScript.
 */
using DevExpress.CodeRush.StructuralParser;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.Refactor.Core;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.Common;

namespace Refactor_Declarations {
    partial class ShadyBinaryOperatorPlugIn {
        private void rpRemoveExactComparisonOperator_LanguageSupported(
            LanguageSupportedEventArgs ea) {
            // Handled ends true only when ProductManager accepts the provider name for this
            // language and the language is HTML or JavaScript. Every other case leaves it false.
            ea.Handled = false;
            if (!ProductManager.IsLanguageSupported(
                rpRemoveComparisonOperator.ProviderName, ea.LanguageID)) {
                return;
            }
            ea.Handled = ea.LanguageID == "HTML" ||
                ea.LanguageID == "JavaScript";
        }

        private void rpRemoveExactComparisonOperator_CheckAvailability(
            object sender, CheckContentAvailabilityEventArgs ea) {
            ea.Available = CheckAvailability(ea.Element);
        }

        private void rpRemoveExactComparisonOperator_Apply(
            object sender, ApplyContentEventArgs ea) {
            ApplyChanges(ea);
        }

        private void rpRemoveExactComparisonOperator_PreparePreview(
            object sender, PrepareContentPreviewEventArgs ea) {
            PreviewChanges(ea);
        }
    }
}
