/*
 * Holds the five settings of the Encapsulate Field options page and moves them to and from a
 * DecoupledStorage under one section. LoadFrom starts from a fresh default object and reads each
 * key with the current value as fallback. Save writes the same five keys under the same names, so
 * a Save followed by LoadFrom gives back the same values.
 */
using DevExpress.CodeRush.Core;

namespace Refactor_Declarations
{
    /// <summary>
    /// The options of the Encapsulate Field page. A new object holds the defaults that the page's
    /// designer code checks at first.
    /// </summary>
    public class EncapsulateFieldOptions
    {
        /// <summary>
        /// Every key is read and written under this section, so values saved earlier are found only
        /// while it stays the same.
        /// </summary>
        const string Section = "EncapsulateField";

        /// <summary>
        /// UsePicker is the same value as AtPoint, so code that reads AtPoint sees this default.
        /// </summary>
        public MemberPosition PropertyPosition { get; set; } = MemberPosition.UsePicker;
        public ReplaceMethod ReplaceMethod { get; set; } = ReplaceMethod.Manual;
        public bool UseSourceVisibility { get; set; }
        public bool ChangeFieldVisibility { get; set; } = true;
        public bool FieldVisibilityAccordingOptions { get; set; }

        /// <summary>
        /// Each read builds a new object, so LoadFrom can change what it gets without altering any
        /// other caller's defaults.
        /// </summary>
        public static EncapsulateFieldOptions Default
        {
            get { return new EncapsulateFieldOptions(); }
        }

        /// <summary>
        /// Each value that is not stored keeps its default.
        /// </summary>
        public static EncapsulateFieldOptions LoadFrom(DecoupledStorage storage)
        {
            EncapsulateFieldOptions options = Default;
            options.PropertyPosition = storage.ReadEnum(Section, "PropertyPosition", options.PropertyPosition);
            options.ReplaceMethod = storage.ReadEnum(Section, "ReplaceMethod", options.ReplaceMethod);
            options.UseSourceVisibility = storage.ReadBoolean(Section, "UseSourceVisibility", options.UseSourceVisibility);
            options.ChangeFieldVisibility = storage.ReadBoolean(Section, "ChangeFieldVisibility", options.ChangeFieldVisibility);
            options.FieldVisibilityAccordingOptions = storage.ReadBoolean(Section, "FieldVisibilityAccordingOptions", options.FieldVisibilityAccordingOptions);
            return options;
        }

        public void Save(DecoupledStorage storage)
        {
            storage.WriteEnum(Section, "PropertyPosition", PropertyPosition);
            storage.WriteEnum(Section, "ReplaceMethod", ReplaceMethod);
            storage.WriteBoolean(Section, "UseSourceVisibility", UseSourceVisibility);
            storage.WriteBoolean(Section, "ChangeFieldVisibility", ChangeFieldVisibility);
            storage.WriteBoolean(Section, "FieldVisibilityAccordingOptions", FieldVisibilityAccordingOptions);
        }
    }
}
