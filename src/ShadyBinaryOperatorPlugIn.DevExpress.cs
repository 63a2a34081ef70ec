/*
 * Sets up the plug-in's single code provider. It registers and auto-activates the provider with
 * undo, loads its image from resources, and routes its four events to the handlers.
 */
namespace Refactor_Declarations {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using DevExpress.CodeRush.StructuralParser;
    using DevExpress.CodeRush.PlugInCore;
    using DevExpress.Refactor.Core;
    using DevExpress.CodeRush.Core;
    partial class ShadyBinaryOperatorPlugIn {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The description and hint text set below are replaced by UI text when the plug-in
        /// initializes.
        /// </summary>
        private DevExpress.CodeRush.Core.CodeProvider rpRemoveComparisonOperator;
        #region Component Designer generated code
        /// <summary> 
        /// Required method for DXCore Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShadyBinaryOperatorPlugIn));
            this.rpRemoveComparisonOperator = new DevExpress.CodeRush.Core.CodeProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.rpRemoveComparisonOperator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // rpRemoveComparisonOperator
            // 
            this.rpRemoveComparisonOperator.ActionHintText = "Remove comparison operator";
            this.rpRemoveComparisonOperator.AutoActivate = true;
            this.rpRemoveComparisonOperator.AutoUndo = true;
            this.rpRemoveComparisonOperator.CodeIssueMessage = null;
            this.rpRemoveComparisonOperator.Description = "Removes the comparison operator";
            this.rpRemoveComparisonOperator.Image = ((System.Drawing.Bitmap)(resources.GetObject("rpRemoveComparisonOperator.Image")));
            this.rpRemoveComparisonOperator.NeedsSelection = false;
            this.rpRemoveComparisonOperator.ProviderName = "Remove Comparison Operator";
            this.rpRemoveComparisonOperator.Register = true;
            this.rpRemoveComparisonOperator.RequiresSubMenuChoice = false;
            this.rpRemoveComparisonOperator.SupportsAsyncMode = false;
            this.rpRemoveComparisonOperator.CheckAvailability += new DevExpress.Refactor.Core.CheckAvailabilityEventHandler(this.rpRemoveExactComparisonOperator_CheckAvailability);
            this.rpRemoveComparisonOperator.LanguageSupported += new LanguageSupportedEventHandler(this.rpRemoveExactComparisonOperator_LanguageSupported);
            this.rpRemoveComparisonOperator.Apply += new DevExpress.Refactor.Core.ApplyRefactoringEventHandler(this.rpRemoveExactComparisonOperator_Apply);
            this.rpRemoveComparisonOperator.PreparePreview += new DevExpress.Refactor.Core.PrepareRefactoringPreviewEventHandler(this.rpRemoveExactComparisonOperator_PreparePreview);
            ((System.ComponentModel.ISupportInitialize)(this.rpRemoveComparisonOperator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
        #endregion
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
