/*
 * Lays out the options page with a bold heading, two check editors and a separate check box. The
 * two check editors share RadioGroupIndex 1, so they act as one radio pair, with "Below
 * declaration" checked at first. The layout also wires the page's restore, prepare and commit
 * events to their handlers and disposes the component container.
 */
namespace Refactor_Declarations {
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using System.Drawing;
    using DevExpress.CodeRush.Core;
    using DevExpress.DXCore.Controls.XtraEditors.Controls;
    partial class OptSplitInitializationFromDeclaration {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;
        #region Component Designer generated code
        /// <summary> 
        /// Required method for DXCore Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.lblMove = new System.Windows.Forms.Label();
            this.rbBelowDeclaration = new DevExpress.DXCore.Controls.XtraEditors.CheckEdit();
            this.rbNearReference = new DevExpress.DXCore.Controls.XtraEditors.CheckEdit();
            this.cbInsertLine = new DevExpress.DXCore.Controls.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.rbBelowDeclaration.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbNearReference.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbInsertLine.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // lblMove
            // 
            this.lblMove.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblMove.Location = new System.Drawing.Point(8, 8);
            this.lblMove.Name = "lblMove";
            this.lblMove.Size = new System.Drawing.Size(480, 24);
            this.lblMove.TabIndex = 0;
            this.lblMove.Text = "Move initialization:";
            // 
            // rbBelowDeclaration
            // 
            this.rbBelowDeclaration.EditValue = true;
            this.rbBelowDeclaration.Location = new System.Drawing.Point(24, 32);
            this.rbBelowDeclaration.Name = "rbBelowDeclaration";
            this.rbBelowDeclaration.Properties.Caption = "Below declaration";
            this.rbBelowDeclaration.Properties.CheckStyle = ((DevExpress.DXCore.Controls.XtraEditors.Controls.CheckStyles)(-1));
            this.rbBelowDeclaration.Properties.RadioGroupIndex = 1;
            this.rbBelowDeclaration.Size = new System.Drawing.Size(464, 18);
            this.rbBelowDeclaration.TabIndex = 1;
            // 
            // rbNearReference
            // 
            this.rbNearReference.Location = new System.Drawing.Point(24, 64);
            this.rbNearReference.Name = "rbNearReference";
            this.rbNearReference.Properties.Caption = "Near first reference";
            this.rbNearReference.Properties.CheckStyle = ((DevExpress.DXCore.Controls.XtraEditors.Controls.CheckStyles)(-1));
            this.rbNearReference.Properties.RadioGroupIndex = 1;
            this.rbNearReference.Size = new System.Drawing.Size(464, 18);
            this.rbNearReference.TabIndex = 2;
            this.rbNearReference.TabStop = false;
            // 
            // cbInsertLine
            // 
            this.cbInsertLine.Location = new System.Drawing.Point(8, 96);
            this.cbInsertLine.Name = "cbInsertLine";
            this.cbInsertLine.Properties.Caption = "Insert an empty line between declaration and initialization";
            this.cbInsertLine.Size = new System.Drawing.Size(480, 18);
            this.cbInsertLine.TabIndex = 16;
            // 
            // OptSplitInitializationFromDeclaration
            // 
            this.Controls.Add(this.cbInsertLine);
            this.Controls.Add(this.rbNearReference);
            this.Controls.Add(this.rbBelowDeclaration);
            this.Controls.Add(this.lblMove);
            this.Name = "OptSplitInitializationFromDeclaration";
            this.RestoreDefaults += new OptionsPage.RestoreDefaultsEventHandler(this.OptSplitInitializationFromDeclaration_RestoreDefaults);
            this.PreparePage += new OptionsPage.PreparePageEventHandler(this.OptSplitInitializationFromDeclaration_PreparePage);
            this.CommitChanges += new OptionsPage.CommitChangesEventHandler(this.OptSplitInitializationFromDeclaration_CommitChanges);
            ((System.ComponentModel.ISupportInitialize)(this.rbBelowDeclaration.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbNearReference.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbInsertLine.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Its checked state maps to the BelowDeclaration option, and it forms a radio pair with
        /// rbNearReference.
        /// </summary>
        private DevExpress.DXCore.Controls.XtraEditors.CheckEdit rbBelowDeclaration;
        private System.Windows.Forms.Label lblMove;
        private DevExpress.DXCore.Controls.XtraEditors.CheckEdit cbInsertLine;
        private DevExpress.DXCore.Controls.XtraEditors.CheckEdit rbNearReference;
    }
}
