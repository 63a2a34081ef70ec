using DevExpress.CodeRush.Core;

namespace Refactor_Declarations {
	/// <summary>
	/// The options of the Split Initialization from Declaration page. A new object holds the
	/// defaults that the page's designer code checks at first.
	/// </summary>
	public class SplitInitializationFromDeclarationOptions {
		const string Section = "SplitInitializationFromDeclaration";

		public bool BelowDeclaration { get; set; } = true;
		public bool NearReference { get; set; }
		public bool InsertLine { get; set; }

		public static SplitInitializationFromDeclarationOptions Default {
			get { return new SplitInitializationFromDeclarationOptions(); }
		}

		/// <summary>
		/// Each value that is not stored keeps its default.
		/// </summary>
		public static SplitInitializationFromDeclarationOptions LoadFrom(DecoupledStorage storage) {
			SplitInitializationFromDeclarationOptions options = Default;
			options.BelowDeclaration = storage.ReadBoolean(Section, "BelowDeclaration", options.BelowDeclaration);
			options.NearReference = storage.ReadBoolean(Section, "NearReference", options.NearReference);
			options.InsertLine = storage.ReadBoolean(Section, "InsertLine", options.InsertLine);
			return options;
		}

		public void Save(DecoupledStorage storage) {
			storage.WriteBoolean(Section, "BelowDeclaration", BelowDeclaration);
			storage.WriteBoolean(Section, "NearReference", NearReference);
			storage.WriteBoolean(Section, "InsertLine", InsertLine);
		}
	}
}
