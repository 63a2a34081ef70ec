/*
 * Moves option values between the page's controls and its storage. Committing saves what the
 * controls hold, preparing loads stored values into them, and restoring defaults only shows the
 * default options without saving them.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

using DevExpress.CodeRush.Core;

namespace Refactor_Declarations {
	public partial class OptSplitInitializationFromDeclaration : OptionsPage {
		private void OptSplitInitializationFromDeclaration_CommitChanges(
			object sender, OptionsPageStorageEventArgs ea) {
			GetOptionsFromUI().Save(ea.Storage);
		}

		private void OptSplitInitializationFromDeclaration_PreparePage(
			object sender, OptionsPageStorageEventArgs ea) {
			TransferOptionsToUI(LoadOptions(ea.Storage));
		}

		private void OptSplitInitializationFromDeclaration_RestoreDefaults(
			object sender, OptionsPageEventArgs ea) {
			TransferOptionsToUI(SplitInitializationFromDeclarationOptions.Default);
		}
	}
}
