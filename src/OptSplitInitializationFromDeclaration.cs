/*
 * Names the options page by category and page name, and gives static access to its storage, so
 * options can be loaded without an instance of the page.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

using DevExpress.CodeRush.Core;
using DevExpress.DXCore.Controls.XtraEditors.Controls;
namespace Refactor_Declarations {
	public partial class OptSplitInitializationFromDeclaration : OptionsPage {
		public OptSplitInitializationFromDeclaration() {
			InitializeComponent();
		}
		protected override void Initialize() {
			base.Initialize();
		}
		public static string GetCategory() {
			return "Editor\\Refactoring";
		}
		public static string GetPageName() {
			return "Split Initialization from Declaration";
		}
		/// <summary>
		/// Each read calls GetStorage again with the category and page name, and LoadOptions
		/// disposes what it receives.
		/// </summary>
		public static DecoupledStorage Storage {
			get { return CodeRush.Options.GetStorage(GetCategory(), GetPageName()); }
		}
		public override string Category {
				get { return GetCategory(); }
		}
		public override string PageName {
			get { return GetPageName(); }
		}
	}
}
