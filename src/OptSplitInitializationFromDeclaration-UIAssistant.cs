/*
 * Copies options between a settings object and the page's three controls, one field per control,
 * in both directions. The two methods must pair each control with the same option, or a load
 * followed by a save would change the stored values.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using DevExpress.CodeRush.Core;
using DevExpress.DXCore.Controls.XtraEditors.Controls;
namespace Refactor_Declarations {
	public partial class OptSplitInitializationFromDeclaration : OptionsPage {
		#region TransferOptionsToUI
		private void TransferOptionsToUI(SplitInitializationFromDeclarationOptions options) {
			if (options == null) {
				throw new ArgumentNullException("options");
			}

			rbBelowDeclaration.Checked = options.BelowDeclaration;
			rbNearReference.Checked = options.NearReference;
			cbInsertLine.Checked = options.InsertLine;
		}
		#endregion
		#region GetOptionsFromUI
		/// <summary>
		/// Builds a new options object on each call, and reads the two radio-style editors
		/// separately.
		/// </summary>
		private SplitInitializationFromDeclarationOptions GetOptionsFromUI() {
			SplitInitializationFromDeclarationOptions options = new SplitInitializationFromDeclarationOptions();

			options.BelowDeclaration = rbBelowDeclaration.Checked;
			options.NearReference = rbNearReference.Checked;
			options.InsertLine = cbInsertLine.Checked;

			return options;
		}
		#endregion
	}
}
