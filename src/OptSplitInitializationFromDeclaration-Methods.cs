/*
 * Reads the page's options either from a given storage, which must not be null, or from the page's
 * own storage, which is disposed once the options are read.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using DevExpress.CodeRush.Core;
using DevExpress.DXCore.Controls.XtraEditors.Controls;

namespace Refactor_Declarations {
	public partial class OptSplitInitializationFromDeclaration : OptionsPage {
		static SplitInitializationFromDeclarationOptions LoadOptions(
			DecoupledStorage storage) {
			if (storage == null) {
				throw new ArgumentNullException("storage");
			}
			return SplitInitializationFromDeclarationOptions.LoadFrom(storage);
		}
		public static SplitInitializationFromDeclarationOptions LoadOptions() {
			// The using block disposes the storage when LoadOptions returns or throws.
			using (DecoupledStorage storage = Storage) {
				return LoadOptions(storage);
			}
		}
	}
}
