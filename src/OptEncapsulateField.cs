/*
 * Builds and runs the settings page for the encapsulate-field refactoring. The page has four
 * groups of radio-style check editors: where the new property goes, how existing references are
 * replaced, the property's visibility, and the field's visibility. The host raises three events
 * that drive the page. PreparePage loads EncapsulateFieldOptions from storage into the controls,
 * CommitChanges reads the controls back and saves them, and RestoreDefaults shows the default
 * options. The static LoadOptions lets other code read the saved settings without creating the
 * page.
 */
namespace Refactor_Declarations
{
    using DevExpress.CodeRush.Core;
    using DevExpress.Refactor.Core;
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.DXCore.Controls.XtraEditors;
    using DevExpress.DXCore.Controls.XtraEditors.Controls;

    public class OptEncapsulateField : OptionsPage
    {
        private Container components;
        private CheckEdit rbUsePicker;
        private CheckEdit rbBelow;
        private CheckEdit rbAbove;
        private Label label1;
        private CheckEdit rbNone;
        private CheckEdit rbManual;
        private CheckEdit rbAutomatic;
        private Label lblReplace;
        private CheckEdit cbChangeFieldVisibility;
        private Label label2;
        private CheckEdit cbUseSourceVisibility;
        private CheckEdit cbPublicProperty;
        private CheckEdit cbDoNotChange;
        private CheckEdit cbFieldVisibilityAccordingOptions;
        private Label lblInsertCode;

        public OptEncapsulateField()
        {
            this.InitializeComponent();
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        public static string GetCategory()
        {
            return "Editor\\Refactoring";
        }

        public static string GetPageName()
        {
            return "Encapsulate Field";
        }

        /// <summary>
        /// Each get opens a new storage for this category and page, and the caller owns it;
        /// LoadOptions() disposes it with a using block.
        /// </summary>
        public static DecoupledStorage Storage
        {
            get
            {
                return CodeRush.Options.GetStorage(GetCategory(), GetPageName());
            }
        }

        public override string Category
        {
            get { return GetCategory(); }
        }

        public override string PageName
        {
            get { return GetPageName(); }
        }

        /// <summary>
        /// Editors that share a RadioGroupIndex behave as one choice: 1 is insert position, 2 is
        /// reference replacement, 3 is property visibility and 4 is field visibility. Within each
        /// group, the editor whose EditValue is true starts checked: rbUsePicker, rbManual,
        /// cbPublicProperty and cbChangeFieldVisibility.
        /// </summary>
        private void InitializeComponent()
        {
            this.rbUsePicker = new CheckEdit();
            this.rbBelow = new CheckEdit();
            this.rbAbove = new CheckEdit();
            this.lblInsertCode = new Label();
            this.label1 = new Label();
            this.rbNone = new CheckEdit();
            this.rbManual = new CheckEdit();
            this.rbAutomatic = new CheckEdit();
            this.lblReplace = new Label();
            this.cbChangeFieldVisibility = new CheckEdit();
            this.label2 = new Label();
            this.cbUseSourceVisibility = new CheckEdit();
            this.cbPublicProperty = new CheckEdit();
            this.cbDoNotChange = new CheckEdit();
            this.cbFieldVisibilityAccordingOptions = new CheckEdit();
            ((ISupportInitialize)(this.rbUsePicker.Properties)).BeginInit();
            ((ISupportInitialize)(this.rbBelow.Properties)).BeginInit();
            ((ISupportInitialize)(this.rbAbove.Properties)).BeginInit();
            ((ISupportInitialize)(this.rbNone.Properties)).BeginInit();
            ((ISupportInitialize)(this.rbManual.Properties)).BeginInit();
            ((ISupportInitialize)(this.rbAutomatic.Properties)).BeginInit();
            ((ISupportInitialize)(this.cbChangeFieldVisibility.Properties)).BeginInit();
            ((ISupportInitialize)(this.cbUseSourceVisibility.Properties)).BeginInit();
            ((ISupportInitialize)(this.cbPublicProperty.Properties)).BeginInit();
            ((ISupportInitialize)(this.cbDoNotChange.Properties)).BeginInit();
            ((ISupportInitialize)(this.cbFieldVisibilityAccordingOptions.Properties)).BeginInit();
            ((ISupportInitialize)(this)).BeginInit();
            base.SuspendLayout();
            this.rbUsePicker.EditValue = true;
            this.rbUsePicker.Location = new Point(0x18, 0x60);
            this.rbUsePicker.Name = "rbUsePicker";
            this.rbUsePicker.Properties.Caption = "At the location I choose with the target picker";
            this.rbUsePicker.Properties.CheckStyle = ~((CheckStyles)0);
            this.rbUsePicker.Properties.RadioGroupIndex = 1;
            this.rbUsePicker.Size = new Size(0x188, 0x12);
            this.rbUsePicker.TabIndex = 3;
            this.rbBelow.Location = new Point(0x18, 0x40);
            this.rbBelow.Name = "rbBelow";
            this.rbBelow.Properties.Caption = "Below the field";
            this.rbBelow.Properties.CheckStyle = ~((CheckStyles)0);
            this.rbBelow.Properties.RadioGroupIndex = 1;
            this.rbBelow.Size = new Size(0x188, 0x12);
            this.rbBelow.TabIndex = 2;
            this.rbBelow.TabStop = false;
            this.rbAbove.Location = new Point(0x18, 0x20);
            this.rbAbove.Name = "rbAbove";
            this.rbAbove.Properties.Caption = "At the top of the parent code block";
            this.rbAbove.Properties.CheckStyle = ~((CheckStyles)0);
            this.rbAbove.Properties.RadioGroupIndex = 1;
            this.rbAbove.Size = new Size(0x188, 0x12);
            this.rbAbove.TabIndex = 1;
            this.rbAbove.TabStop = false;
            this.lblInsertCode.AutoSize = true;
            this.lblInsertCode.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.lblInsertCode.Location = new Point(8, 8);
            this.lblInsertCode.Name = "lblInsertCode";
            this.lblInsertCode.Size = new Size(0x6c, 0x10);
            this.lblInsertCode.TabIndex = 0;
            this.lblInsertCode.Text = "Insert new property:";
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.label1.Location = new Point(8, 0xf8);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x61, 0x10);
            this.label1.TabIndex = 9;
            this.label1.Text = "Property visibility:";
            this.rbNone.Location = new Point(0x18, 0x98);
            this.rbNone.Name = "rbNone";
            this.rbNone.Properties.Caption = "Do not replace anything";
            this.rbNone.Properties.CheckStyle = ~((CheckStyles)0);
            this.rbNone.Properties.RadioGroupIndex = 2;
            this.rbNone.Size = new Size(0x188, 0x12);
            this.rbNone.TabIndex = 6;
            this.rbNone.TabStop = false;
            this.rbManual.EditValue = true;
            this.rbManual.Location = new Point(0x18, 0xd8);
            this.rbManual.Name = "rbManual";
            this.rbManual.Properties.Caption = "Replace only the references I choose";
            this.rbManual.Properties.CheckStyle = ~((CheckStyles)0);
            this.rbManual.Properties.RadioGroupIndex = 2;
            this.rbManual.Size = new Size(0x188, 0x12);
            this.rbManual.TabIndex = 8;
            this.rbAutomatic.Location = new Point(0x18, 0xb8);
            this.rbAutomatic.Name = "rbAutomatic";
            this.rbAutomatic.Properties.Caption = "Replace all references with the reference to the property";
            this.rbAutomatic.Properties.CheckStyle = ~((CheckStyles)0);
            this.rbAutomatic.Properties.RadioGroupIndex = 2;
            this.rbAutomatic.Size = new Size(0x188, 0x12);
            this.rbAutomatic.TabIndex = 7;
            this.rbAutomatic.TabStop = false;
            this.lblReplace.AutoSize = true;
            this.lblReplace.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.lblReplace.Location = new Point(8, 0x80);
            this.lblReplace.Name = "lblReplace";
            this.lblReplace.Size = new Size(0xb7, 0x10);
            this.lblReplace.TabIndex = 5;
            this.lblReplace.Text = "When references to the field exist:";
            this.cbChangeFieldVisibility.EditValue = true;
            this.cbChangeFieldVisibility.Location = new Point(0x18, 0x168);
            this.cbChangeFieldVisibility.Name = "cbChangeFieldVisibility";
            this.cbChangeFieldVisibility.Properties.Caption = "Make the field private (if it matches the property's visibility)";
            this.cbChangeFieldVisibility.Properties.CheckStyle = ~((CheckStyles)0);
            this.cbChangeFieldVisibility.Properties.RadioGroupIndex = 4;
            this.cbChangeFieldVisibility.Size = new Size(0x1a0, 0x12);
            this.cbChangeFieldVisibility.TabIndex = 13;
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.label2.Location = new Point(8, 0x150);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x4e, 0x10);
            this.label2.TabIndex = 12;
            this.label2.Text = "Field visibility:";
            this.cbUseSourceVisibility.Location = new Point(0x18, 0x130);
            this.cbUseSourceVisibility.Name = "cbUseSourceVisibility";
            this.cbUseSourceVisibility.Properties.Caption = "Match the field's visibility";
            this.cbUseSourceVisibility.Properties.CheckStyle = ~((CheckStyles)0);
            this.cbUseSourceVisibility.Properties.RadioGroupIndex = 3;
            this.cbUseSourceVisibility.Size = new Size(0x1a0, 0x12);
            this.cbUseSourceVisibility.TabIndex = 11;
            this.cbUseSourceVisibility.TabStop = false;
            this.cbPublicProperty.EditValue = true;
            this.cbPublicProperty.Location = new Point(0x18, 0x110);
            this.cbPublicProperty.Name = "cbPublicProperty";
            this.cbPublicProperty.Properties.Caption = "According Code Style options";
            this.cbPublicProperty.Properties.CheckStyle = ~((CheckStyles)0);
            this.cbPublicProperty.Properties.RadioGroupIndex = 3;
            this.cbPublicProperty.Size = new Size(0x1a0, 0x12);
            this.cbPublicProperty.TabIndex = 10;
            this.cbDoNotChange.Location = new Point(0x18, 0x1a8);
            this.cbDoNotChange.Name = "cbDoNotChange";
            this.cbDoNotChange.Properties.Caption = "Do not change the field visibility";
            this.cbDoNotChange.Properties.CheckStyle = ~((CheckStyles)0);
            this.cbDoNotChange.Properties.RadioGroupIndex = 4;
            this.cbDoNotChange.Size = new Size(0x1a0, 0x12);
            this.cbDoNotChange.TabIndex = 15;
            this.cbDoNotChange.TabStop = false;
            this.cbFieldVisibilityAccordingOptions.Location = new Point(0x18, 0x188);
            this.cbFieldVisibilityAccordingOptions.Name = "cbFieldVisibilityAccordingOptions";
            this.cbFieldVisibilityAccordingOptions.Properties.Caption = "According Code Style options";
            this.cbFieldVisibilityAccordingOptions.Properties.CheckStyle = ~((CheckStyles)0);
            this.cbFieldVisibilityAccordingOptions.Properties.RadioGroupIndex = 4;
            this.cbFieldVisibilityAccordingOptions.Size = new Size(0x1a0, 0x12);
            this.cbFieldVisibilityAccordingOptions.TabIndex = 14;
            this.cbFieldVisibilityAccordingOptions.TabStop = false;
            base.Controls.Add(this.cbFieldVisibilityAccordingOptions);
            base.Controls.Add(this.cbDoNotChange);
            base.Controls.Add(this.cbPublicProperty);
            base.Controls.Add(this.cbUseSourceVisibility);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.cbChangeFieldVisibility);
            base.Controls.Add(this.rbNone);
            base.Controls.Add(this.rbManual);
            base.Controls.Add(this.rbAutomatic);
            base.Controls.Add(this.lblReplace);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.rbUsePicker);
            base.Controls.Add(this.rbBelow);
            base.Controls.Add(this.rbAbove);
            base.Controls.Add(this.lblInsertCode);
            base.Name = "OptEncapsulateField";
            base.RestoreDefaults += this.OptEncapsulateField_RestoreDefaults;
            base.PreparePage += this.OptEncapsulateField_PreparePage;
            base.CommitChanges += this.OptEncapsulateField_CommitChanges;
            ((ISupportInitialize)(this.rbUsePicker.Properties)).EndInit();
            ((ISupportInitialize)(this.rbBelow.Properties)).EndInit();
            ((ISupportInitialize)(this.rbAbove.Properties)).EndInit();
            ((ISupportInitialize)(this.rbNone.Properties)).EndInit();
            ((ISupportInitialize)(this.rbManual.Properties)).EndInit();
            ((ISupportInitialize)(this.rbAutomatic.Properties)).EndInit();
            ((ISupportInitialize)(this.cbChangeFieldVisibility.Properties)).EndInit();
            ((ISupportInitialize)(this.cbUseSourceVisibility.Properties)).EndInit();
            ((ISupportInitialize)(this.cbPublicProperty.Properties)).EndInit();
            ((ISupportInitialize)(this.cbDoNotChange.Properties)).EndInit();
            ((ISupportInitialize)(this.cbFieldVisibilityAccordingOptions.Properties)).EndInit();
            ((ISupportInitialize)(this)).EndInit();
            base.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void TransferOptionsToUI(EncapsulateFieldOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");
            // A PropertyPosition outside these three cases leaves every box in group 1 as it was;
            // the ReplaceMethod switch below works the same way for group 2.
            switch (options.PropertyPosition)
            {
                case MemberPosition.Above:
                    this.rbAbove.Checked = true;
                    break;

                case MemberPosition.Below:
                    this.rbBelow.Checked = true;
                    break;

                case MemberPosition.UsePicker:
                    this.rbUsePicker.Checked = true;
                    break;
            }
            switch (options.ReplaceMethod)
            {
                case ReplaceMethod.None:
                    this.rbNone.Checked = true;
                    break;

                case ReplaceMethod.Manual:
                    this.rbManual.Checked = true;
                    break;

                case ReplaceMethod.Automatic:
                    this.rbAutomatic.Checked = true;
                    break;
            }
            this.cbUseSourceVisibility.Checked = options.UseSourceVisibility;
            // cbPublicProperty has no stored flag of its own; it is set to the opposite of
            // UseSourceVisibility because the two boxes share group 3.
            this.cbPublicProperty.Checked = !options.UseSourceVisibility;
            this.cbChangeFieldVisibility.Checked = options.ChangeFieldVisibility;
            // cbDoNotChange is likewise derived as the opposite of ChangeFieldVisibility, while
            // cbFieldVisibilityAccordingOptions has its own flag even though it shares group 4.
            this.cbDoNotChange.Checked = !options.ChangeFieldVisibility;
            this.cbFieldVisibilityAccordingOptions.Checked = options.FieldVisibilityAccordingOptions;
        }

        private EncapsulateFieldOptions GetOptionsFromUI()
        {
            // Starting from a new object means a group with nothing checked keeps whatever the
            // constructor sets.
            EncapsulateFieldOptions options = new EncapsulateFieldOptions();
            if (this.rbAbove.Checked)
            {
                options.PropertyPosition = MemberPosition.Above;
            }
            else if (this.rbBelow.Checked)
            {
                options.PropertyPosition = MemberPosition.Below;
            }
            else if (this.rbUsePicker.Checked)
            {
                options.PropertyPosition = MemberPosition.UsePicker;
            }
            if (this.rbNone.Checked)
            {
                options.ReplaceMethod = ReplaceMethod.None;
            }
            else if (this.rbManual.Checked)
            {
                options.ReplaceMethod = ReplaceMethod.Manual;
            }
            else if (this.rbAutomatic.Checked)
            {
                options.ReplaceMethod = ReplaceMethod.Automatic;
            }
            // Only one box per pair is read, because the stored flag encodes both. For example,
            // choosing "Do not change the field visibility" leaves cbChangeFieldVisibility and
            // cbFieldVisibilityAccordingOptions unchecked, so both flags save as false.
            options.UseSourceVisibility = this.cbUseSourceVisibility.Checked;
            options.ChangeFieldVisibility = this.cbChangeFieldVisibility.Checked;
            options.FieldVisibilityAccordingOptions = this.cbFieldVisibilityAccordingOptions.Checked;
            return options;
        }

        private static EncapsulateFieldOptions LoadOptions(DecoupledStorage storage)
        {
            if (storage == null)
            {
                // Rejects a null storage before the call to LoadFrom.
                throw new ArgumentNullException("storage");
            }
            return EncapsulateFieldOptions.LoadFrom(storage);
        }

        public static EncapsulateFieldOptions LoadOptions()
        {
            // The using block disposes the storage after loading, even if LoadFrom throws.
            using (DecoupledStorage storage = Storage)
            {
                return LoadOptions(storage);
            }
        }

        private void OptEncapsulateField_CommitChanges(object sender, OptionsPageStorageEventArgs ea)
        {
            // Writes into the storage the host supplies in the event args.
            this.GetOptionsFromUI().Save(ea.Storage);
        }

        private void OptEncapsulateField_PreparePage(object sender, OptionsPageStorageEventArgs ea)
        {
            // The storage comes from the event args and is not disposed here, unlike in
            // LoadOptions().
            EncapsulateFieldOptions options = LoadOptions(ea.Storage);
            this.TransferOptionsToUI(options);
        }

        private void OptEncapsulateField_RestoreDefaults(object sender, OptionsPageEventArgs ea)
        {
            // Only the controls change here; the defaults are saved only when CommitChanges runs
            // afterwards.
            this.TransferOptionsToUI(EncapsulateFieldOptions.Default);
        }
    }
}
