/*
 * Turns a field under the caret into a property inside the CodeRush plug-in model, then points the
 * field's references at that property. Three refactoring providers drive it: a read-write one, a
 * read-only one, and one that hands the work to Visual Studio's own C# refactoring. Availability
 * checks decide whether the field qualifies. An apply call may first run a modal target picker. It
 * then rewrites the field declaration, generates and inserts the property text, and rewrites
 * references either all at once or through an interactive change session. Per-run state lives in
 * private fields that the set-up, tear-down and cancel handlers reset between runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Specialized;
using System.Diagnostics;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.Core.Replacement;
using DevExpress.CodeRush.StructuralParser;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.Refactor.Core;
using DevExpress.DXCore.Constants;
using DevExpress.CodeRush.Common;
using PlugInDescription = DevExpress.CodeRush.Core.PlugInDescription;
using Attribute = DevExpress.CodeRush.StructuralParser.Attribute;

namespace Refactor_Declarations
{
  /// <summary>
  /// Keeps mutable per-run state, so the steps of one run must happen in order. References are
  /// collected before the field declaration is rewritten, and the property is generated from a
  /// clone taken before that rewrite.
  /// </summary>
  public class EncapsulateFieldPlugIn : StandardPlugIn
  {
    /// <summary>
    /// Name of the method that generated setters call when CodeRush.XPO reports the enclosing type
    /// as persistent.
    /// </summary>
    const string STR_SetPropertyValue = "SetPropertyValue";
    /// <summary>
    /// Name of the setter parameter, used both to declare it and as the value assigned to the
    /// field.
    /// </summary>
    const string STR_Value = "value";

    private System.ComponentModel.IContainer components;
    private DevExpress.CodeRush.PlugInCore.ActionHint actEncapsulateField;
    private DevExpress.CodeRush.PlugInCore.TargetPicker tpEncapsulateField;
    private DevExpress.CodeRush.Core.ShortcutsHint keyHntEncapsulateField;
    private DevExpress.Refactor.Core.RefactoringProvider rpEncapsulateField;
    private DevExpress.CodeRush.Core.BigFeedback fdBkEncapsulateFieldCancelled;
    private DevExpress.Refactor.Core.InteractiveChangeRepresentor crEncapsulateField;
    /// <summary>
    /// Current field name. It starts as the element's name and is replaced after the declaration is
    /// converted, so later lookups use the name as it stands in the edited text.
    /// </summary>
    private string _FieldName;
    private string _PropertyName;
    /// <summary>
    /// End of the last variable in the field's declaration list; FindField uses it to locate the
    /// field again after reparsing.
    /// </summary>
    private SourcePoint _FieldEndPoint;
    private TextDocument _Document;
    private Property _Property;
    /// <summary>
    /// The field being encapsulated, found again after each reparse; it carries over from the first
    /// apply pass to the picker's TargetSelected handler.
    /// </summary>
    private Variable _ActiveVariable;
    private EncapsulateFieldOptions _Options;
    /// <summary>
    /// Null until the target picker reports a location; a non-null value marks the second pass for
    /// ActivateRefactoring and ExecuteRefactoring.
    /// </summary>
    private TargetPickerLocation _PickerLocation;
    /// <summary>
    /// Pending reference edits, collected before the field changes and cleared when a manual
    /// replacement session stops.
    /// </summary>
    private CodeReplacer _CodeReplacer;
    private DevExpress.Refactor.Core.RefactoringProvider rpEncapsulateFieldRO;
    /// <summary>
    /// Generated doc comment and attribute text copied from the field and prepended to the property
    /// code; emptied after every apply.
    /// </summary>
    private string _SupportElements;
    /// <summary>
    /// True while the read-only provider runs; it suppresses the setter and keeps assigning
    /// references on the field.
    /// </summary>
    private bool _IsReadOnly;
    private DevExpress.Refactor.Core.RefactoringProvider rpVSEncapsulateField;

    #region Class constructor, User Interface setup

    /// <summary>
    /// InitializeComponent must run first because LoadUserInterfaceText writes into the components
    /// it creates.
    /// </summary>
    public EncapsulateFieldPlugIn()
    {
      // Required to allow the Visual Studio .NET Windows Forms designer to support your component
      InitializeComponent();
      
      // Load localized UI text
      LoadUserInterfaceText();
    }
    /// <summary>
    /// Replaces the designer-set captions and descriptions on the providers, the action hint and
    /// the shortcut hint with localized strings from the refactoring UI resources.
    /// </summary>
    public void LoadUserInterfaceText()
    {
      rpEncapsulateField.Description = DevExpress.Refactor.Core.UI.EncapsulateField.Description;
      rpEncapsulateField.DisplayName = DevExpress.Refactor.Core.UI.EncapsulateField.Name;
      rpEncapsulateField.ActionHintText = DevExpress.Refactor.Core.UI.EncapsulateField.Name;
      rpEncapsulateFieldRO.Description = DevExpress.Refactor.Core.UI.EncapsulateFieldReadOnly.Description;
      rpEncapsulateFieldRO.DisplayName = DevExpress.Refactor.Core.UI.EncapsulateFieldReadOnly.Name;
      rpEncapsulateFieldRO.ActionHintText = DevExpress.Refactor.Core.UI.EncapsulateField.Name;
      rpVSEncapsulateField.Image = DevExpress.CodeRush.Core.CodeRush.Resources.VisualStudioIcon;
      rpVSEncapsulateField.Description = DevExpress.Refactor.Core.UI.EncapsulateField.Description + " " + DevExpress.Refactor.Core.UI.VisualStudioCSRefactoring.Description;
      rpVSEncapsulateField.DisplayName = DevExpress.Refactor.Core.UI.EncapsulateField.Name;

      actEncapsulateField.Feature = SharedText.Refactoring;
      actEncapsulateField.Text = DevExpress.Refactor.Core.UI.EncapsulateField.Name;

      // Target Picker
      keyHntEncapsulateField.ChangeBehaviorDescription("Refactor Target Move Up", SharedText.MoveTargetPickerUp);
      keyHntEncapsulateField.ChangeBehaviorDescription("Refactor Target Move Down", SharedText.MoveTargetPickerDown);
      keyHntEncapsulateField.ChangeBehaviorDescription("Refactor Accept", DevExpress.Refactor.Core.UI.EncapsulateField.DeclareAtTarget);
      keyHntEncapsulateField.ChangeBehaviorDescription("Refactor Cancel", SharedText.CancelThisRefactoring);
      keyHntEncapsulateField.Key = DevExpress.Refactor.Core.UI.ShortCutHint.Key;
      keyHntEncapsulateField.Behavior = DevExpress.Refactor.Core.UI.ShortCutHint.Behavior;
      keyHntEncapsulateField.UndefinedText = DevExpress.Refactor.Core.UI.ShortCutHint.UndefinedText;
      keyHntEncapsulateField.OrText = DevExpress.Refactor.Core.UI.ShortCutHint.OrText;
      keyHntEncapsulateField.Title = DevExpress.Refactor.Core.UI.EncapsulateField.TargetingTitle;
    }
    public override void InitializePlugIn()
    {
      base.InitializePlugIn();
    }
    public override void FinalizePlugIn()
    {
      base.FinalizePlugIn();
    }
    /// <summary>
    /// Designer wiring. The read-write and read-only providers share the SetUp and TearDown
    /// handlers but each has its own Apply and CheckAvailability handler; the Visual Studio
    /// provider has neither set-up nor tear-down. The modal target picker reports Canceled or
    /// TargetSelected, and the change representor feeds the manual replacement session. BeginInit
    /// and EndInit bracket the property assignments so each component applies them as one batch.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      DevExpress.CodeRush.Core.InsertionPoint insertionPoint1 = new DevExpress.CodeRush.Core.InsertionPoint();
      DevExpress.CodeRush.Core.ShortcutsHintRow shortcutsHintRow1 = new DevExpress.CodeRush.Core.ShortcutsHintRow();
      DevExpress.CodeRush.Core.ShortcutsHintRow shortcutsHintRow2 = new DevExpress.CodeRush.Core.ShortcutsHintRow();
      DevExpress.CodeRush.Core.ShortcutsHintRow shortcutsHintRow3 = new DevExpress.CodeRush.Core.ShortcutsHintRow();
      DevExpress.CodeRush.Core.ShortcutsHintRow shortcutsHintRow4 = new DevExpress.CodeRush.Core.ShortcutsHintRow();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EncapsulateFieldPlugIn));
      this.actEncapsulateField = new DevExpress.CodeRush.PlugInCore.ActionHint(this.components);
      this.tpEncapsulateField = new DevExpress.CodeRush.PlugInCore.TargetPicker(this.components);
      this.keyHntEncapsulateField = new DevExpress.CodeRush.Core.ShortcutsHint(this.components);
      this.fdBkEncapsulateFieldCancelled = new DevExpress.CodeRush.Core.BigFeedback(this.components);
      this.rpEncapsulateField = new DevExpress.Refactor.Core.RefactoringProvider(this.components);
      this.crEncapsulateField = new DevExpress.Refactor.Core.InteractiveChangeRepresentor();
      this.rpEncapsulateFieldRO = new DevExpress.Refactor.Core.RefactoringProvider(this.components);
      this.rpVSEncapsulateField = new DevExpress.Refactor.Core.RefactoringProvider(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.actEncapsulateField)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.tpEncapsulateField)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.rpEncapsulateField)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.crEncapsulateField)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.rpEncapsulateFieldRO)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.rpVSEncapsulateField)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
      // 
      // actEncapsulateField
      // 
      this.actEncapsulateField.Color = System.Drawing.Color.Red;
      this.actEncapsulateField.Feature = null;
      this.actEncapsulateField.OptionsPath = null;
      this.actEncapsulateField.ResetDisplayCountOnStartup = false;
      this.actEncapsulateField.Text = "$Encapsulate Field";
      // 
      // tpEncapsulateField
      // 
      this.tpEncapsulateField.BigHint = null;
      this.tpEncapsulateField.Code = null;
      insertionPoint1.ArrowFillColor = System.Drawing.Color.Red;
      insertionPoint1.ArrowFillOpacity = 30;
      insertionPoint1.ArrowLineColor = System.Drawing.Color.Red;
      insertionPoint1.LineColor = System.Drawing.Color.Red;
      insertionPoint1.LineOpacity = 200;
      this.tpEncapsulateField.InsertionPoint = insertionPoint1;
      this.tpEncapsulateField.IsModalMode = true;
      this.tpEncapsulateField.ShortcutsHint = this.keyHntEncapsulateField;
      this.tpEncapsulateField.Canceled += new System.EventHandler(this.tpEncapsulateField_Canceled);
      this.tpEncapsulateField.TargetSelected += new DevExpress.CodeRush.PlugInCore.TargetSelectedEventHandler(this.tpEncapsulateField_TargetSelected);
      // 
      // keyHntEncapsulateField
      // 
      this.keyHntEncapsulateField.AnimationSpeed = DevExpress.CodeRush.Core.AnimationSpeed.Normal;
      this.keyHntEncapsulateField.Behavior = "Behavior";
      this.keyHntEncapsulateField.FeatureDetail = null;
      this.keyHntEncapsulateField.Key = "Key";
      shortcutsHintRow1.ActionName = "Refactor Target Move Up";
      shortcutsHintRow1.Behavior = "$Move the target picker <b>up</b>.";
      shortcutsHintRow1.Icon = DevExpress.CodeRush.Core.BehaviorIcon.KeyboardDown;
      shortcutsHintRow1.RowName = "";
      shortcutsHintRow1.RowStyle = DevExpress.CodeRush.Core.RowStyle.Normal;
      shortcutsHintRow2.ActionName = "Refactor Target Move Down";
      shortcutsHintRow2.Behavior = "$Move the target picker <b>down</b>.";
      shortcutsHintRow2.Icon = DevExpress.CodeRush.Core.BehaviorIcon.KeyboardDown;
      shortcutsHintRow2.RowName = "";
      shortcutsHintRow2.RowStyle = DevExpress.CodeRush.Core.RowStyle.AlternatingRow;
      shortcutsHintRow3.ActionName = "Refactor Accept";
      shortcutsHintRow3.Behavior = "$<b>Place the Property</b> at the target location.";
      shortcutsHintRow3.Icon = DevExpress.CodeRush.Core.BehaviorIcon.LeftClick;
      shortcutsHintRow3.RowName = "";
      shortcutsHintRow3.RowStyle = DevExpress.CodeRush.Core.RowStyle.Normal;
      shortcutsHintRow4.ActionName = "Refactor Cancel";
      shortcutsHintRow4.Behavior = "$<b>Cancel</b> this refactoring.";
      shortcutsHintRow4.Icon = DevExpress.CodeRush.Core.BehaviorIcon.RightClick;
      shortcutsHintRow4.RowName = "";
      shortcutsHintRow4.RowStyle = DevExpress.CodeRush.Core.RowStyle.CaptionBelow;
      this.keyHntEncapsulateField.Shortcuts.Add(shortcutsHintRow1);
      this.keyHntEncapsulateField.Shortcuts.Add(shortcutsHintRow2);
      this.keyHntEncapsulateField.Shortcuts.Add(shortcutsHintRow3);
      this.keyHntEncapsulateField.Shortcuts.Add(shortcutsHintRow4);
      this.keyHntEncapsulateField.Title = "$Encapsulate Field -- Targeting";
      this.keyHntEncapsulateField.UserGuidePage = null;
      // 
      // fdBkEncapsulateFieldCancelled
      // 
      this.fdBkEncapsulateFieldCancelled.Text = "$Encapsulate Field\r\nCancelled";
      // 
      // rpEncapsulateField
      // 
      this.rpEncapsulateField.ActionHintText = "";
      this.rpEncapsulateField.AutoActivate = true;
      this.rpEncapsulateField.AutoUndo = false;
      this.rpEncapsulateField.Description = "$Encapsulates a field into a read-write property and replaces all occurrences o" +
    "f this field throughout the class with the newly declared property.";
      this.rpEncapsulateField.Image = ((global::System.Drawing.Bitmap)(resources.GetObject("rpEncapsulateField.Image")));
      this.rpEncapsulateField.NeedsSelection = false;
      this.rpEncapsulateField.ProviderName = "Encapsulate Field";
      this.rpEncapsulateField.Register = true;
      this.rpEncapsulateField.SupportsAsyncMode = false;
      this.rpEncapsulateField.TearDown += new DevExpress.Refactor.Core.TearDownRefactoringEventHandler(this.rpEncapsulateField_TearDown);
      this.rpEncapsulateField.LanguageSupported += new DevExpress.CodeRush.Core.LanguageSupportedEventHandler(this.rpEncapsulateField_LanguageSupported);
      this.rpEncapsulateField.Apply += new DevExpress.Refactor.Core.ApplyRefactoringEventHandler(this.rpEncapsulateField_Execute);
      this.rpEncapsulateField.SetUp += new DevExpress.Refactor.Core.SetUpRefactoringEventHandler(this.rpEncapsulateField_SetUp);
      this.rpEncapsulateField.CheckAvailability += new DevExpress.Refactor.Core.CheckAvailabilityEventHandler(this.rpEncapsulateField_CheckAvailability);
      // 
      // crEncapsulateField
      // 
      this.crEncapsulateField.IsPaused = false;
      this.crEncapsulateField.LeaveMarkers = false;
      this.crEncapsulateField.Started += new System.EventHandler(this.crEncapsulateField_Started);
      this.crEncapsulateField.PrepareForStart += new DevExpress.CodeRush.PlugInCore.ChangeRepresentorPrepareEventHandler(this.crEncapsulateField_PrepareForStart);
      this.crEncapsulateField.Stopped += new System.EventHandler(this.crEncapsulateField_Stopped);
      // 
      // rpEncapsulateFieldRO
      // 
      this.rpEncapsulateFieldRO.ActionHintText = "";
      this.rpEncapsulateFieldRO.AutoActivate = true;
      this.rpEncapsulateFieldRO.AutoUndo = false;
      this.rpEncapsulateFieldRO.Description = "$Encapsulates a field into a read-only property and replaces all occurrences of" +
    " this field throughout the class with the newly declared property.";
      this.rpEncapsulateFieldRO.Image = ((global::System.Drawing.Bitmap)(resources.GetObject("rpEncapsulateFieldRO.Image")));
      this.rpEncapsulateFieldRO.NeedsSelection = false;
      this.rpEncapsulateFieldRO.ProviderName = "Encapsulate Field (read-only)";
      this.rpEncapsulateFieldRO.Register = true;
      this.rpEncapsulateFieldRO.SupportsAsyncMode = false;
      this.rpEncapsulateFieldRO.TearDown += new DevExpress.Refactor.Core.TearDownRefactoringEventHandler(this.rpEncapsulateField_TearDown);
      this.rpEncapsulateFieldRO.Apply += new DevExpress.Refactor.Core.ApplyRefactoringEventHandler(this.rpEncapsulateFieldRO_Apply);
      this.rpEncapsulateFieldRO.SetUp += new DevExpress.Refactor.Core.SetUpRefactoringEventHandler(this.rpEncapsulateField_SetUp);
      this.rpEncapsulateFieldRO.CheckAvailability += new DevExpress.Refactor.Core.CheckAvailabilityEventHandler(this.rpEncapsulateFieldRO_CheckAvailability);
      // 
      // rpVSEncapsulateField
      // 
      this.rpVSEncapsulateField.ActionHintText = "";
      this.rpVSEncapsulateField.AutoActivate = true;
      this.rpVSEncapsulateField.AutoUndo = false;
      this.rpVSEncapsulateField.Description = "Encapsulates a field into a read-write property and replaces all occurrences of t" +
    "his field throughout the class with the newly declared property. This C# refact" +
    "oring is part of Visual Studio.";
      this.rpVSEncapsulateField.DisplayName = "Encapsulate Field";
      this.rpVSEncapsulateField.Image = ((global::System.Drawing.Bitmap)(resources.GetObject("rpVSEncapsulateField.Image")));
      this.rpVSEncapsulateField.NeedsSelection = false;
      this.rpVSEncapsulateField.ProviderName = "Encapsulate Field (VS)";
      this.rpVSEncapsulateField.Register = true;
      this.rpVSEncapsulateField.SupportsAsyncMode = false;
      this.rpVSEncapsulateField.LanguageSupported += new DevExpress.CodeRush.Core.LanguageSupportedEventHandler(this.rpVSEncapsulateField_LanguageSupported);
      this.rpVSEncapsulateField.Apply += new DevExpress.Refactor.Core.ApplyRefactoringEventHandler(this.rpVSEncapsulateField_Apply);
      this.rpVSEncapsulateField.CheckAvailability += new DevExpress.Refactor.Core.CheckAvailabilityEventHandler(this.rpVSEncapsulateField_CheckAvailability);
      // 
      // EncapsulateFieldPlugIn
      // 
      this.OptionsChanged += new DevExpress.CodeRush.Core.OptionsChangedEventHandler(this.EncapsulateFieldPlugIn_OptionsChanged);
      ((System.ComponentModel.ISupportInitialize)(this.actEncapsulateField)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.tpEncapsulateField)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.rpEncapsulateField)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.crEncapsulateField)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.rpEncapsulateFieldRO)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.rpVSEncapsulateField)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

    }
    #endregion

    #region Initialize, Finalize data

    #region TargetPicker
    /// <summary>
    /// Forgets any picked location, so the next apply starts the picker again when the options ask
    /// for placement at a chosen point.
    /// </summary>
    private void InitializePicker()
    {
      _PickerLocation = null;
    }
    #endregion
    /// <summary>
    /// Clears names, positions, options and the pending replacer. Options reload lazily through the
    /// Options property on their next access.
    /// </summary>
    private void InitializeFields()
    {
      _Options = null;
      _Property = null;
      _Document = null;
      _CodeReplacer = null;
      _FieldName = string.Empty;
      _PropertyName = string.Empty;
      _FieldEndPoint = SourcePoint.Empty;
    }
    #endregion

    #region IsValidVariable methods
    /// <summary>
    /// Rejects only fields initialized by a constructor call that carries an object initializer,
    /// such as new Point { X = 1 }. Fields with no initializer, or with any other expression, pass.
    /// </summary>
    private bool IsValidExpression(Variable variable)
    {
      InitializedVariable field = variable as InitializedVariable;
      if (field == null)
        return true;
      Expression expression = field.Expression;
      if (expression == null)
        return true;
      if (expression is ObjectCreationExpression && ((ObjectCreationExpression)expression).ObjectInitializer != null)
        return false;
      return true;
    }
    /// <summary>
    /// With a selection, the selection must cover exactly the field name. Without one, the caret
    /// must lie in the name, in the type, or in the declaration's starting word as
    /// CodeRush.Source.GetStartWordRange reports it.
    /// </summary>
    private bool IsValidSelection(RefactoringContext context, Variable variable)
    {
      if (context == null || variable == null)
        return false;
      SourceRange nameRange = variable.NameRange;
      if (context.Selection.Exists)
        return nameRange == context.Selection.LogicalRange;
      else
      {
        SourcePoint caretPoint = context.Caret.SourcePoint;
        if (nameRange.Contains(caretPoint))
          return true;
        SourceRange typeRange = variable.TypeRange;
        if (typeRange.Contains(caretPoint))
          return true;
        if (CodeRush.Source.GetStartWordRange(variable).Contains(caretPoint))
          return true;
      }
      return false;
    }
    /// <summary>
    /// Compares the returned expression's source text with the field name as whole strings, so
    /// return _x matches field _x while return this._x does not.
    /// </summary>
    private bool IsValidReturnExpression(TextDocument document, Return returnStatement, Variable variable)
    {
      if (document == null || returnStatement == null || variable == null)
        return false;
      Expression returnExpression = returnStatement.Expression;
      if (returnExpression == null)
        return false;
      string expressionText = document.GetText(returnExpression.Range);
      if (String.Compare(expressionText, variable.Name) == 0)
        return true;
      return false;
    }
    private bool IsXPOPersistentType()
    {
      return CodeRush.XPO.IsPersistent(CodeRush.Source.ActiveType as TypeDeclaration);
    }
    /// <summary>
    /// A property counts as wrapping the field when any direct child of its getter returns exactly
    /// the field name; a property without a getter never counts.
    /// </summary>
    private bool IsValidProperty(TextDocument document, Property property, Variable variable)
    {
      if (document == null || property == null || variable == null)
        return false;
      if (property.Getter == null)
        return false;
      NodeList returnStatements = property.Getter.Nodes;
      for (int i = 0; i < returnStatements.Count; i++)
      {
        Return returnStatement = returnStatements[i] as Return;
        if (IsValidReturnExpression(document, returnStatement, variable))
          return true;
      }
      return false;
    }
    /// <summary>
    /// Looks only at properties declared directly in the field's enclosing type, and reports true
    /// as soon as one of them already returns the field.
    /// </summary>
    private bool IsAlreadyHasProperty(TextDocument document, Variable variable)
    {
      if (document == null || variable == null)
        return false;
      LanguageElement element = variable.GetParentClassInterfaceStructOrModule();
      if (element == null)
        return false;
      for (int i = 0; i < element.NodeCount; i++)
      {
        Property property = element.Nodes[i] as Property;
        if (property != null)
        {
          if (IsValidProperty(document, property, variable))
            return true;
        }
      }
      return false;
    }
    private bool IsConstVariable(Variable variable)
    {
      if (variable == null)
        return false;
      if (variable is Const)
        return true;
      InitializedVariable field = (variable) as InitializedVariable;
      if (field != null && field.IsConst)
        return true;
      return false;
    }
    /// <summary>
    /// For each attribute on the field, resolves the attribute's declaration and reads the
    /// AttributeUsage applied to that attribute type. If the usage arguments name neither Property
    /// nor All, the attribute could not move to a property, so the result is true. Attributes whose
    /// declaration cannot be resolved, or whose AttributeUsage has no arguments, are ignored.
    /// </summary>
    private bool HasFieldSpecificAttribute(Variable variable)
    {
      if (variable == null)
        return false;
      for (int i = 0; i < variable.AttributeCount; i++)
      {
        Attribute attribute = (variable.Attributes[i]) as Attribute;
        if (attribute != null)
        {
          ITypeElement type = (attribute.GetDeclaration(false)) as ITypeElement;
          if (type != null)
          {
            IAttributeElementCollection attributes = type.Attributes;
            foreach (IAttributeElement subAttribute in attributes)
            {
              if (subAttribute.Arguments.Count > 0)
              {
                string name = subAttribute.Name;
                if (name == "AttributeUsage" ||
                    name == "AttributeUsageAttribute")
                {
                  if (!HasPropertyAttributeTarget(subAttribute.Arguments))
                    return true;
                }
              }
            }
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Walks the argument tree depth-first for an element named Property or All. For
    /// AttributeTargets.Field | AttributeTargets.Property, the Property member turns up among the
    /// children and the result is true.
    /// </summary>
    private bool HasPropertyAttributeTarget(IElement arg)
    {
      if (arg == null)
        return false;
      string name = arg.Name;
      if (name == "Property" || name == "All")
        return true;
      IElementCollection children = arg.Children;
      foreach (IElement child in children)
        if (HasPropertyAttributeTarget(child))
          return true;
      return false;
    }
    private bool HasPropertyAttributeTarget(IExpressionCollection args)
    {
      if (args == null)
        return false;
      foreach (IExpression arg in args)
        if (HasPropertyAttributeTarget(arg))
          return true;
      return false;
    }
    /// <summary>
    /// Returns Unavailable at the first failing check, in this order: language, field-ness,
    /// read-only compatibility, typedefs, fixed buffers, C++ managed types, constants,
    /// initializers, caret position, an existing wrapping property, and field-specific attributes.
    /// A read-only field passes only for the read-only provider.
    /// </summary>
    private RefactoringAvailability GetAvailability(CheckAvailabilityEventArgs ea, bool isReadOnly)
    {
      if (ea.ActiveLanguage == "JavaScript")
        return RefactoringAvailability.Unavailable;

      Variable activeVariable = ea.Element.GetActiveVariable();
      if (activeVariable == null)
        return RefactoringAvailability.Unavailable;
      if (!activeVariable.IsField)
        return RefactoringAvailability.Unavailable;
      if (activeVariable.IsReadOnly && !isReadOnly)
        return RefactoringAvailability.Unavailable;
      TypeDeclaration type = activeVariable.GetParentClassInterfaceStructOrModule() as TypeDeclaration;
      if (type != null && type.IsTypeDef)
        return RefactoringAvailability.Unavailable;
      if (activeVariable.IsTypeDef)
        return RefactoringAvailability.Unavailable;
      if (activeVariable.IsFixedSizeBuffer)
        return RefactoringAvailability.Unavailable;
      // In C++ only managed classes and structs qualify; a null enclosing type also fails here.
      if (CodeRush.Language.IsCPlusPlus && !(type is ManagedClass) && !(type is ManagedStruct))
        return RefactoringAvailability.Unavailable;

      if (IsConstVariable(activeVariable))
        return RefactoringAvailability.Unavailable;
      if (!IsValidExpression(activeVariable))
        return RefactoringAvailability.Unavailable;
      // The context built from the event arguments supplies the selection and caret that
      // IsValidSelection checks.
      if (!IsValidSelection(new RefactoringContext(ea), activeVariable))
        return RefactoringAvailability.Unavailable;
      if (IsAlreadyHasProperty(ea.TextDocument, activeVariable))
        return RefactoringAvailability.Unavailable;
      if (HasFieldSpecificAttribute(activeVariable))
        return RefactoringAvailability.Unavailable;
      return RefactoringAvailability.Available;
    }
    #endregion

    #region GetPropertyData
    /// <summary>
    /// The variable argument is not read. The name comes from _FieldName through the CodeRush
    /// string named PropertyNameFromField, and NameCollision then adjusts it until it is unique in
    /// the field's type, or in the active type when no field is set.
    /// </summary>
    private string GetPropertyName(Variable variable)
    {
      string name = CodeRush.Strings.Get("PropertyNameFromField", _FieldName);
      LanguageElement element = _ActiveVariable != null ? _ActiveVariable.GetParentClassInterfaceStructOrModule() : CodeRush.Source.ActiveType;
      return NameCollision.GetUniqueNameInsideScope(element, name, CodeRush.Language.IsCaseSensitive);
    }
    /// <summary>
    /// Implicitly typed variables get the language's object type, simplified for the file.
    /// Otherwise the declared type reference is reused, or one is built from the member type name.
    /// </summary>
    private TypeReferenceExpression GetPropertyType(Variable variable)
    {
      if (variable == null)
        return null;
      if (variable is ImplicitVariable)
      {
        TypeReferenceExpression typeReference = CodeRush.Language.GetObjectTypeReferenceExpression();
        return SourceModelUtils.SimplifyTypeReference(variable.FileNode, typeReference);
      }
      TypeReferenceExpression result  = variable.MemberTypeReference;
      if (result == null)
        result = new TypeReferenceExpression(variable.MemberType);
      return result;
    }
    /// <summary>
    /// Without a variable the property is public. The UseSourceVisibility option copies the field's
    /// visibility; otherwise the code-style property scope decides.
    /// </summary>
    private MemberVisibility GetPropertyVisibility(Variable variable)
    {
      if (variable == null)
        return MemberVisibility.Public;
      else if (Options.UseSourceVisibility)
        return variable.Visibility;
      else
        return CodeRush.CodeStyle.ScopeProperty;
    }
    /// <summary>
    /// When the picker points above a bottom element, the point is used as is. When it points after
    /// a top member whose last comment ends beyond that member, the property goes after the comment
    /// so the comment stays with its member. Returns Empty when nothing was picked.
    /// </summary>
    private SourcePoint GetPropertyPointPicker()
    {
      if (_PickerLocation != null && _PickerLocation.SourcePoint != SourcePoint.Empty)
      {
        if (_PickerLocation.BottomElement != null)
          return _PickerLocation.SourcePoint;
        Member member = _PickerLocation.TopElement as Member;
        if (member != null && member.CommentCount > 0)
        {
          LanguageElement comment = member.Comments[member.CommentCount - 1];
          if (comment.Range.End > member.Range.End)
            return comment.Range.End;
        }
        return _PickerLocation.SourcePoint;
      }
      return SourcePoint.Empty;
    }
    /// <summary>
    /// Chooses the insertion point from the PropertyPosition option. For Beyond, it sets the shared
    /// DeclarationsHelper.FieldEndPoint before asking for the point below the field.
    /// </summary>
    private SourcePoint GetPropertyPoint(Variable variable)
    {
      if (variable == null)
        return SourcePoint.Empty;
      switch (Options.PropertyPosition)
      {
        case MemberPosition.Up:
          return DeclarationsHelper.GetPositionPointType(variable);
        case MemberPosition.Beyond:
          DeclarationsHelper.FieldEndPoint = _FieldEndPoint;
          return DeclarationsHelper.GetPositionPointBelow(variable);
        case MemberPosition.AtPoint:
         return GetPropertyPointPicker();
      }
      return SourcePoint.Empty;
    }
    /// <summary>
    /// Builds a getter that returns the field. Outside persistent types, the caret text command
    /// goes before the field name so the caret lands on it after insertion.
    /// </summary>
    private Get GetPropertyGetter(ElementBuilder elementBuilder, bool isXPOPersistentType)
    {
      if (elementBuilder == null)
        return null;
      Get getter = elementBuilder.BuildGetter();
      string name = _FieldName;
      if (!isXPOPersistentType)
        name = TextCommands.Caret + name;
      elementBuilder.AddReturn(getter, name);
      return getter;
    }
    /// <summary>
    /// Returns null for the read-only refactoring and for read-only fields. For persistent types
    /// the body becomes SetPropertyValue("Name", ref _field, value), with the quoted name linked to
    /// the property name; otherwise it is a plain assignment of value to the field.
    /// </summary>
    private Set GetPropertySetter(ElementBuilder elementBuilder, Variable variable, bool isXPOPersistentType)
    {
      Set setter = null;
      if (elementBuilder == null || variable == null)
        return setter;
      if (_IsReadOnly)
        return setter;
      if (!variable.IsReadOnly)
      {
        setter = elementBuilder.BuildSetter();
        Param param = new Param(STR_Value);
        param.MemberTypeReference = GetPropertyType(variable);
        setter.AddParameter(param);
        if (isXPOPersistentType)
        {
          ExpressionCollection parameters = new ExpressionCollection();
          parameters.Add(new SnippetExpression("\"" + TextCommands.Link(_PropertyName) + "\""));
          parameters.Add(new ArgumentDirectionExpression(ArgumentDirection.Ref, new SnippetExpression(_FieldName)));
          parameters.Add(new SnippetExpression(STR_Value));
          elementBuilder.AddMethodCall(setter, STR_SetPropertyValue, parameters, null);
        }
        else
          elementBuilder.AddAssignment(setter, _FieldName, STR_Value);
      }
      return setter;
    }
    /// <summary>
    /// Sets _PropertyName as a side effect. For persistent types it wraps the declared name in
    /// caret, link and block-anchor commands, tying it to the string in the setter. In languages
    /// other than C#, a property with no setter is marked read-only explicitly.
    /// </summary>
    private Property GetPropertyElement(ElementBuilder elementBuilder, Variable variable)
    {
      if (elementBuilder == null || variable == null)
        return null;
      bool isXPOPersistentType = IsXPOPersistentType();
      string name = _PropertyName = GetPropertyName(variable);
      Get getter = GetPropertyGetter(elementBuilder, isXPOPersistentType);
      Set setter = GetPropertySetter(elementBuilder, variable, isXPOPersistentType);
      if (isXPOPersistentType)
        name = TextCommands.Caret + TextCommands.Link(name) + TextCommands.BlockAnchor;
      Property property = new Property(name);
      property.MemberTypeReference = GetPropertyType(variable);
      property.Visibility = GetPropertyVisibility(variable);
      property.IsStatic = variable.IsStatic;
      if (setter == null && !CodeRush.Language.IsCSharp)
        property.IsReadOnly = true;
      if (getter != null)
        property.AddNode(getter);
      if (setter != null)
        property.AddNode(setter);
      return property;
    }
    /// <summary>
    /// Runs after a reparse. It first checks the node at the saved field end point, which also
    /// reaches implicit and multi-variable declarations. A variable found there is accepted when
    /// the current field name starts with its name, and an array-style name is reset to the bare
    /// variable name. Otherwise it scans the active type's direct members for an exact name match,
    /// returning null if there is none.
    /// </summary>
    private Variable FindField()
    {
      LanguageElement activeType = CodeRush.Source.ActiveClassInterfaceStructOrModule;
      if (activeType == null)
        return null;
      // for implicit variables
      LanguageElement active = CodeRush.Source.GetNodeAt(this._FieldEndPoint);
      if (active != null)
      {
        Variable activeField = active.GetParentStatementOrVariable() as Variable;
        if (activeField != null)
        {
          if (this._FieldName.StartsWith(activeField.Name))
          {
            if (activeField.ArrayNameModifiers != null && activeField.ArrayNameModifiers.Count > 0)
              this._FieldName = activeField.Name;
            return activeField;
          }
        }
      }
      for (int i = 0; i < activeType.NodeCount; i++)
      {
        Variable variable = activeType.Nodes[i] as Variable;
        if (variable != null && variable.Name == this._FieldName)
          return variable;
      }
      return null;
    }
    /// <summary>
    /// Uses an exact name match among the active type's direct members; returns null when no type
    /// is active or no property matches.
    /// </summary>
    private Property FindProperty()
    {
      LanguageElement activeType = CodeRush.Source.ActiveClassInterfaceStructOrModule;
      if (activeType == null)
        return null;
      for (int i = 0; i < activeType.NodeCount; i++)
      {
        Property property = activeType.Nodes[i] as Property;
        if (property != null && property.Name == _PropertyName)
          return property;
      }
      return null;
    }
    /// <summary>
    /// For Beyond, and for AtPoint when no bottom element was picked, the text goes in at the end
    /// of a preceding element. It therefore gets a leading line break and loses its final one.
    /// Empty input stays empty.
    /// </summary>
    private string CorrectProperty(string property)
    {
      if (property == string.Empty)
        return string.Empty;
      switch (Options.PropertyPosition)
      {
        case MemberPosition.AtPoint:
          if (_PickerLocation != null && _PickerLocation.BottomElement == null)
            return "\r\n" + CodeRush.StrUtil.RemoveLastLineTerminator(property);
          break;
        case MemberPosition.Beyond:
          return "\r\n" + CodeRush.StrUtil.RemoveLastLineTerminator(property);
      }
      return property;
    }
    /// <summary>
    /// Builds the property with the language's element builder and prefixes the copied doc comment
    /// and attributes held in _SupportElements.
    /// </summary>
    private string GenerateProperty(Variable variable)
    {
      if (variable == null)
        return string.Empty;
      ElementBuilder elementBuilder = CodeRush.Language.GetActiveElementBuilder();
      Property property = GetPropertyElement(elementBuilder, variable);
      string code = _SupportElements + CodeRush.Language.GenerateElement(property);
      return CorrectProperty(code);
    }
    /// <summary>
    /// Gathers a clone of the field's doc comment and clones of its attribute sections into one
    /// list, then generates their code. DataMemberAttribute entries are removed from the cloned
    /// sections, so that attribute stays on the field only.
    /// </summary>
    private string GetSupportElementsCode(Variable variable)
    {
      if (variable == null)
        return string.Empty;
      LanguageElement docComment = null;
      ElementList list = new ElementList();
      if (variable.DocComment != null)
      {
        docComment = variable.DocComment.Clone() as LanguageElement;
        list.AddNode(docComment);
      }
      for (int i = 0; i < variable.AttributeSectionsCount; i++)
      {
        AttributeSection attributeSection = variable.AttributeSections[i] as AttributeSection;
        if (attributeSection != null)
        {
          AttributeSection needAttributeSection = attributeSection.Clone() as AttributeSection;

          NodeList attributes = attributeSection.AttributeCollection;
          for (int j = 0; j < attributes.Count; j++)
          {
            Attribute curAttribute = attributes[j] as Attribute;
            if (curAttribute != null)
            {
              IElement declaration = curAttribute.GetDeclaration(false);
              if (declaration != null && declaration.FullName == "System.Runtime.Serialization.DataMemberAttribute")
              {
                needAttributeSection.AttributeCollection.RemoveAt(j);
              }
            }
          }
          list.AddNode(needAttributeSection);
        }
      }
      return CodeRush.Language.GenerateElement(list);
    }
    /// <summary>
    /// Starts the picker at the first property whose name sorts after the new property name, which
    /// keeps properties in alphabetical order. For example, with properties Age and Name and the
    /// new name Count, it starts at Name. If no property sorts later, it starts at the type's last
    /// member and sets atEndOfType.
    /// </summary>
    private LanguageElement GetTargetPickerStartElement(LanguageElement active, out bool atEndOfType)
    {
      atEndOfType = false;
      if (active == null)
        return null;
      TypeDeclaration type = active.GetParentClassInterfaceStructOrModule() as TypeDeclaration;
      if (type == null)
        return active.GetParentStatementOrVariable();
      string name = GetPropertyName(active as Variable);
      foreach (Property property in type.AllProperties)
      {
        if (String.Compare(property.Name, name) > 0)
          return property;
      }
      // attach to end of type
      int lastElementIndex = type.NodeCount - 1;
      LanguageElement lastElement = type.Nodes[lastElementIndex] as LanguageElement;
      if (lastElement != null)
      {
        atEndOfType = true;
        return lastElement;
      }
      return active.GetParentStatementOrVariable();
    }
    /// <summary>
    /// Returns Empty and inserts nothing when there is no active document, point or text. Insertion
    /// goes through TextExpansions, so the caret, link and anchor commands embedded by the
    /// generators are processed. The inserted range is then formatted and scrolled into view.
    /// </summary>
    private SourceRange InsertProperty(SourcePoint point, string property)
    {
      TextDocument document = CodeRush.Documents.ActiveTextDocument;
      if (document == null || point == SourcePoint.Empty || property == string.Empty)
        return SourceRange.Empty;
      SourcePoint correctPoint = new SourcePoint(point.Line, point.Offset);
      SourceRange propertyRange = CodeRush.TextExpansions.Insert(document, correctPoint, property, false, false);
      propertyRange.End.Line += 1;
      document.Format(propertyRange);
      TextView documentView = document.ActiveView;
      if (documentView == null)
        return propertyRange;
      documentView.MakeVisible(propertyRange);
      return propertyRange;
    }
    #endregion

    #region Change refatoring
    #region ReplaceReferences

    /// <summary>
    /// Applies every collected reference edit at once.
    /// </summary>
    private void ReplaceReferencesAutomatic()
    {
      if (_CodeReplacer == null)
        return;
      _CodeReplacer.ExecuteAllChanges();
    }
    /// <summary>
    /// Starts the interactive change session; its PrepareForStart handler supplies the replacer's
    /// valid changes.
    /// </summary>
    private void ReplaceReferencesManual()
    {
      if (_CodeReplacer == null)
        return;
      this.crEncapsulateField.Start();
    }
    /// <summary>
    /// Options.ReplaceMethod chooses between no replacement, all edits at once, or a session where
    /// the user steps through them.
    /// </summary>
    private void ReplaceReferences()
    {
      if (Options.ReplaceMethod == ReplaceMethod.None)
        return;
      if (Options.ReplaceMethod == ReplaceMethod.Automatic)
        ReplaceReferencesAutomatic();
      if (Options.ReplaceMethod == ReplaceMethod.Manual)
        ReplaceReferencesManual();

    }
    #endregion
    #region ConvertField
    /// <summary>
    /// True when the code-style property scope equals the given visibility. ConvertField passes the
    /// field's own visibility, which is private at that point.
    /// </summary>
    private bool NeedToConvertField(MemberVisibility visibility)
    {
      MemberVisibility fieldVisibility = CodeRush.CodeStyle.ScopeProperty;
      return (fieldVisibility == visibility) ? true : false;
    }
    /// <summary>
    /// Drops a trailing "()" from the name when the variable has array name modifiers, so arr()
    /// becomes arr.
    /// </summary>
    private void RemoveArrayNameModifiers(Variable variable, ref string name)
    {
      if (variable == null)
        return;
      if (variable.ArrayNameModifiers != null && variable.ArrayNameModifiers.Count > 0 )
      {
        if (name.EndsWith("()"))
          name = name.Substring(0, name.Length - 2);
      }
    }
    /// <summary>
    /// Chooses the new field visibility. The default is private; ChangeFieldVisibility off keeps
    /// the current visibility; FieldVisibilityAccordingOptions on overrides both with the
    /// code-style field scope. After DeclarationsHelper rewrites the declaration, the name and end
    /// point are read back from it. The text is then reparsed, and the field is found again and
    /// marked.
    /// </summary>
    private void ConvertField(Variable variable, bool renameField)
    {
      MemberVisibility visibility = MemberVisibility.Private;
      if (!Options.ChangeFieldVisibility)
        visibility = variable.Visibility;
      if (Options.FieldVisibilityAccordingOptions)
        visibility = CodeRush.CodeStyle.ScopeField;
      DeclarationsHelper.ConvertFieldDeclaration(variable, visibility, renameField);
      this._FieldName = DeclarationsHelper.FieldName;
      this._FieldEndPoint = DeclarationsHelper.FieldEndPoint;
      RemoveArrayNameModifiers(variable, ref _FieldName);
      CodeRush.Source.ParseIfTextChanged();
      this._ActiveVariable = FindField();
      if (this._ActiveVariable != null)
      {
        CodeRush.Markers.Drop((TextDocument)this._ActiveVariable.Document, this._ActiveVariable.NameRange.Start, MarkerStyle.Trace, 0, false, true);
      }
    }
    /// <summary>
    /// Records the field name and end point, then decides whether the declaration changes. In the
    /// read-only refactoring, a reference from another type leaves the field untouched. Otherwise
    /// non-private fields are converted. Private fields are converted only when source visibility
    /// is not kept, the code-style property scope is private, and ChangeFieldVisibility is on.
    /// </summary>
    private void ConvertField(Variable variable)
    {
      if (variable == null)
        return;
      this._FieldName = variable.Name;
      this._FieldEndPoint = variable.GetLastVariableFromList().Range.End;
      if (_IsReadOnly)
      {
        TypeDeclaration type = variable.GetParentTypeDeclaration() as TypeDeclaration;
        if (type != null)
        {
          IElementCollection references = variable.FindAllReferences();
          if (references != null)
          {
            foreach (IElement reference in references)
            {
              ITypeElement refType = reference.ParentType;
              if (refType != null && refType.FullName != type.FullName)
                return;
            }
          }
        }
      }
      if (variable.Visibility != MemberVisibility.Private)
      {
        ConvertField(variable, false);
        return;
      }
      if (Options.UseSourceVisibility)
        return;
      if (!NeedToConvertField(variable.Visibility))
        return;
      if (!Options.ChangeFieldVisibility)
        return;
      ConvertField(variable, false);
    }
    #endregion
    /// <summary>
    /// Drops a trace marker at the field name so the user can jump back after the edit.
    /// </summary>
    private void DropMarker(Variable variable)
    {
      if (variable == null)
        return;
      CodeRush.Markers.Drop((TextDocument)variable.Document, variable.NameRange.Start, MarkerStyle.Trace, 0, false, true);
    }

    /// <summary>
    /// The doc comment and attributes are copied, the field is cloned, and the property name and
    /// reference edits are computed while the original declaration is still intact. ConvertField
    /// may then rewrite and reparse, which refreshes _ActiveVariable. The property is generated
    /// from the clone and placed relative to the refreshed field.
    /// </summary>
    private void EncapsulateField(Variable variable)
    {
      if (variable == null)
        return;
      DropMarker(variable);
      _SupportElements = GetSupportElementsCode(variable);
      Variable clonedVariable = (Variable)(variable.Clone());
      _PropertyName = GetPropertyName(variable);
      _CodeReplacer = GetCodeReplacer();
      ConvertField(variable);
      
      string propertyDeclaration = GenerateProperty(clonedVariable); 
      SourcePoint point = GetPropertyPoint(_ActiveVariable);
      InsertProperty(point, propertyDeclaration);
    }
    #endregion

    #region CommonUsedMethods
    /// <summary>
    /// Groups the field and property edits into one compound action named after the refactoring;
    /// the action closes even if an edit throws. A reparse afterwards lets the new property and
    /// field be found again. Reference replacement runs only after the action has closed.
    /// </summary>
    private void ApplyRefactoring(Variable variable)
    {
      if (variable == null)
        return;
      this._FieldEndPoint = variable.GetLastVariableFromList().Range.End;
      TextDocument document = CodeRush.Documents.ActiveTextDocument;
      DevExpress.DXCore.TextBuffers.ICompoundAction compoundAction = document.NewCompoundAction(rpEncapsulateField.DisplayName, true);
      try
      {
        EncapsulateField(variable);
        CodeRush.Source.ParseIfTextChanged();
        _Property = FindProperty();
        _ActiveVariable = FindField();
      }
      finally
      {
        _SupportElements = string.Empty;
        compoundAction.Close();
      }
      ReplaceReferences();
    }
    /// <summary>
    /// Starts the picker in the active view. When the start element is the type's last member, it
    /// moves down once right away so the position after that member is offered.
    /// </summary>
    private void StartTargetPicker(LanguageElement active)
    {
      if (active == null)
        return;
      _PickerLocation = null;
      TextView view = CodeRush.TextViews.Active;
      bool atEndOfType;
      LanguageElement startElement = GetTargetPickerStartElement(active, out atEndOfType);
      tpEncapsulateField.Start(view, startElement);

      // workaround to show the move-down arrow from the start for the other code location:
      if (atEndOfType)
        this.tpEncapsulateField.MoveDown();
    }
    /// <summary>
    /// Activates only on the first pass. When the picker has already returned a location, the
    /// provider is still active from that pass.
    /// </summary>
    private void ActivateRefactoring()
    {
      if (_PickerLocation != null)
        return;
      if (_IsReadOnly)
        rpEncapsulateFieldRO.Activate();
      else
        rpEncapsulateField.Activate();
    }
    private void DeactivateRefactoring()
    {
      if (_IsReadOnly)
        rpEncapsulateFieldRO.Deactivate();
      else
        rpEncapsulateField.Deactivate();
    }
    /// <summary>
    /// Runs twice when the property goes at a picked point: the first call starts the picker and
    /// returns, then TargetSelected calls it again with the stored field. On the pass that applies,
    /// _ActiveVariable is cleared and the provider deactivated even if applying throws.
    /// </summary>
    private void ExecuteRefactoring(LanguageElement active)
    {
      if (active == null)
        return;
      _FieldName = active.Name;
      _ActiveVariable = active.GetActiveVariable();
      ActivateRefactoring();
      if (Options.PropertyPosition == MemberPosition.AtPoint)
      {
        if (_PickerLocation == null || _PickerLocation.SourcePoint == SourcePoint.Empty)
        {
          StartTargetPicker(active);
          return;
        }
      }
      try
      {
        ApplyRefactoring(_ActiveVariable);
      }
      finally
      {
        _ActiveVariable = null;
        DeactivateRefactoring();
      }
    }
    /// <summary>
    /// Resets the picked location, so every apply from a provider begins a fresh run.
    /// </summary>
    private void ApplyRefactoring(TextDocument document, LanguageElement element, bool readOnly)
    {
      InitializePicker();
      _Document = document;
      _IsReadOnly = readOnly;
      ExecuteRefactoring(element);
    }
    #endregion

    #region Options
    /// <summary>
    /// Reads the saved values of this refactoring's options page.
    /// </summary>
    private void LoadOptions()
    {
      _Options = OptEncapsulateField.LoadOptions();
    }
    /// <summary>
    /// Loads the options on first access after a reset.
    /// </summary>
    public EncapsulateFieldOptions Options
    {
      get
      {
        if (_Options == null)
          LoadOptions();
        return _Options;
      }
    }
    #endregion

    #region Events

    #region RefactoringProvider
    /// <summary>
    /// Clears state left by earlier runs before checking availability for the read-write provider.
    /// </summary>
    private void rpEncapsulateField_CheckAvailability(object sender, CheckAvailabilityEventArgs ea)
    {
      InitializeFields();
      InitializePicker();
      ea.Availability = GetAvailability(ea, false);
    }
    private void rpEncapsulateField_Execute(object sender, ApplyRefactoringEventArgs ea)
    {
      ApplyRefactoring(ea.TextDocument, ea.Element, false);
    }
    /// <summary>
    /// Same path as the read-write apply, but with no setter and with assignments kept on the
    /// field.
    /// </summary>
    private void rpEncapsulateFieldRO_Apply(object sender, ApplyRefactoringEventArgs ea)
    {
      ApplyRefactoring(ea.TextDocument, ea.Element, true);
    }
    private void rpEncapsulateField_SetUp(object sender, SetUpRefactoringEventArgs ea)
    {
      InitializeFields();
    }
    /// <summary>
    /// Tear-down resets the state and the picked location for both providers that share this
    /// handler.
    /// </summary>
    private void rpEncapsulateField_TearDown(object sender, TearDownRefactoringEventArgs ea)
    {
      InitializeFields();
      InitializePicker();
    }
    #endregion
    #region Target Picker
    /// <summary>
    /// Cancelling the picker ends the run without edits and deactivates the provider activated on
    /// the first pass.
    /// </summary>
    private void tpEncapsulateField_Canceled(object sender, EventArgs e)
    {
      _ActiveVariable = null;
      InitializePicker();
      DeactivateRefactoring();
    }
    /// <summary>
    /// Stores the chosen location and runs the second pass on the field remembered from the first.
    /// </summary>
    private void tpEncapsulateField_TargetSelected(object sender, TargetSelectedEventArgs ea)
    {
      _PickerLocation = ea.Location;
      ExecuteRefactoring(_ActiveVariable);
    }
    #endregion
    /// <summary>
    /// Reloads only when this refactoring's options page is among the changed pages.
    /// </summary>
    private void EncapsulateFieldPlugIn_OptionsChanged(OptionsChangedEventArgs ea)
    {
      if (ea.OptionsPages.Contains(typeof(OptEncapsulateField)))
      {
        LoadOptions();
      }
    }
    #endregion

    #region IsValidReference methods
    /// <summary>
    /// A reference whose text occurs in the Handles list of its enclosing method, as in Handles
    /// _button.Click, is left on the field.
    /// </summary>
    private bool IsReferenceInHandlesMethod(LanguageElement reference)
    {
      if (reference == null)
        return false;
      Method method = reference.GetParentMethod();
      if (method != null)
      {
        StringCollection handles = method.Handles;
        for (int j = 0; j < handles.Count; j++)
        {
          string handle = handles[j];
          if (handle.IndexOf(reference.ToString()) != -1)
            return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Ref and out arguments need a variable, so these references keep using the field.
    /// </summary>
    private bool IsReferenceInArgumentDirection(LanguageElement reference)
    {
      if (reference == null)
        return false;
      LanguageElement parent = reference.Parent;
      if (parent == null)
        return false;
      if (parent is ArgumentDirectionExpression)
      {
        ArgumentDirectionExpression argumentDirection = (ArgumentDirectionExpression)parent;
        if (argumentDirection.Direction == ArgumentDirection.Out || argumentDirection.Direction == ArgumentDirection.Ref)
          return true;
      }
      return false;
    }
    /// <summary>
    /// Only in the read-only refactoring: a reference that is the entire left side of an assignment
    /// keeps the field, because the property has no setter.
    /// </summary>
    private bool IsReferenceHasAssignment(LanguageElement reference)
    {
      if (reference == null)
        return false;
      if (_IsReadOnly)
      {
        Assignment assignment = reference.GetParent(LanguageElementType.Assignment) as Assignment;
        if (assignment == null)
          return false;
        Expression left = assignment.LeftSide;
        if (left != null)
        {
          if (left.ToString() == reference.ToString())
            return true;
        }
      }
      return false;
    }
    /// <summary>
    /// References inside the new property must keep reading the field. In C++ the same holds inside
    /// a managed property implementation whose name ends with the property name.
    /// </summary>
    private bool IsReferenceInProperty(LanguageElement reference)
    {
      if (reference == null)
        return false;
      Property property = reference.GetParent(LanguageElementType.Property) as Property;
      if (property != null)
      {
        if (property.Name == _PropertyName)
          return true;
      }
      if (CodeRush.Language.IsCPlusPlus)
      {
        Method method = reference.GetParent(LanguageElementType.Method) as Method;
        if (method != null)
        {
          if (method.MethodType == MethodTypeEnum.ManagedPropertyImplementation)
          {
            if (method.Name.EndsWith(_PropertyName))
              return true;
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Assignments to a read-only field stay on the field; the check also applies when no active
    /// variable is set.
    /// </summary>
    private bool IsReadonlyReferenceInitialization(LanguageElement reference)
    {
      if (reference == null)
        return false;
      if (_ActiveVariable != null && !_ActiveVariable.IsReadOnly)
        return false;
      Assignment assignment = reference.GetParent(LanguageElementType.Assignment) as Assignment;
      if (assignment == null)
        return false;
      Expression left = assignment.LeftSide;
      if (left != null)
      {
        if (left.ToString() == reference.ToString())
          return true;
      }
      return false;
    }
    /// <summary>
    /// Any reference inside a struct constructor keeps the field.
    /// </summary>
    private bool IsReferenceInsideStructConstructor(LanguageElement reference)
    {
      if (reference == null)
        return false;
      Method method = reference.GetParentMethod();
      return (method != null && method.IsConstructor && reference.GetParent(LanguageElementType.Struct) != null);
    }
    /// <summary>
    /// In the read-only refactoring, parentheses are skipped upward. A reference whose nearest
    /// other parent is a unary operator, as in -(count) or count++, keeps the field.
    /// </summary>
    private bool IsReferenceInUnaryOperator(LanguageElement reference)
    {
      if (!_IsReadOnly)
        return false;
      IExpression exp = reference.Parent as IExpression;
      while (exp != null && exp is IParenthesizedExpression)
        exp = exp.Parent as IExpression;
      return (exp is IUnaryOperatorExpression);
    }
    /// <summary>
    /// Returns false for any reference that must stay on the field; only references that pass every
    /// check are rewritten to the property.
    /// </summary>
    private bool IsValidReference(LanguageElement reference)
    {
      if (reference == null)
        return false;
      if (IsReferenceInProperty(reference))
        return false;
      if (IsReferenceHasAssignment(reference))
        return false;
      if (IsReferenceInUnaryOperator(reference))
        return false;
      if (IsReferenceInHandlesMethod(reference))
        return false;
      if (IsReferenceInArgumentDirection(reference))
        return false;
      if (IsReadonlyReferenceInitialization(reference))
        return false;
      if (IsReferenceInsideStructConstructor(reference))
        return false;
      return true;
    }
    #endregion

    #region CodeReplacer
    /// <summary>
    /// If the property name would clash with a name visible in the referencing method or property,
    /// the reference becomes a this-qualified access. For example, with a property Name used in a
    /// method that has a parameter Name, the unique name differs, so C# code gets this.Name. Case
    /// sensitivity follows the language.
    /// </summary>
    private string GetReplaceText(LanguageElement reference)
    {
      if (reference == null)
        return string.Empty;
      Member member = reference.GetParentMethodOrProperty() as Member;
      if (member != null)
      {
        bool isCaseSensitive = CodeRush.Language.IsCaseSensitive;
        string uniqueName = NameCollision.GetUniqueNameInsideScope(member, _PropertyName, isCaseSensitive);
        if (String.Compare(uniqueName, _PropertyName, !isCaseSensitive) != 0)
        {
          ThisReferenceExpression thisReference = new ThisReferenceExpression();
          QualifiedElementReference element = new QualifiedElementReference(thisReference, _PropertyName, SourceRange.Empty);
          return CodeRush.Language.GenerateExpressionCode(element);
        }
      }
      return _PropertyName;
    }
    /// <summary>
    /// Replaces the reference's first name range with the replacement text. Returns null when the
    /// reference has no parent, the range is empty, or there is no text.
    /// </summary>
    private SetTextChange GetTextChange(DocChangeElement docChange, LanguageElement reference)
    {
      if (docChange == null || reference == null || reference.Parent == null)
        return null;
      IElement element = reference;
      SourceRange range = (SourceRange)element.FirstNameRange;
      string text = GetReplaceText(reference);
      if (range == SourceRange.Empty || text == null || text == string.Empty)
        return null;
      return new SetTextChange(docChange, range, text);
    }

    /// <summary>
    /// References in files with no open document are edited through a source file proxy. Each
    /// element gets one change, and the result is null when no change could be made.
    /// </summary>
    private DocChangeElement GetDocChangeElement(LanguageElement element)
    {
      DocChangeElement docChange = null;
      if (element == null)
        return docChange;

      if (element.Document == null)
        docChange = new DocChangeElement(SourceModelUtils.GetSourceFileProxy(element));
      else
        docChange = new DocChangeElement((TextDocument)element.Document);

      SetTextChange change = GetTextChange(docChange, element);
      if (change == null)
        return null;
      docChange.AddChange(change);
      return docChange;
    }
    /// <summary>
    /// Private fields are searched only in their own type; other fields are searched in the whole
    /// solution, so references in other languages are found too.
    /// </summary>
    private LanguageElement GetFieldScope()
    {
      if (_ActiveVariable == null)
        return null;
      if (_ActiveVariable.Visibility == MemberVisibility.Private)
        return _ActiveVariable.GetParentClassInterfaceStructOrModule();
      return (_ActiveVariable.Solution as LanguageElement); // x-language
    }
    /// <summary>
    /// Filters the references through IsValidReference and wraps each remaining one in its own
    /// document change.
    /// </summary>
    private CodeReplacer GetCodeReplacer(LanguageElementCollection references)
    {
      if (references == null || references.Count == 0)
        return null;
      CodeReplacer codeReplacer = new CodeReplacer();
      for (int i = 0; i < references.Count; i++)
      {
        LanguageElement reference = references[i];
        if (reference != null && IsValidReference(reference))
        {
          DocChangeElement docChange = GetDocChangeElement(reference);
          if (docChange != null)
            codeReplacer.AddChangeElement(docChange);
        }
      }
      return codeReplacer;
    }
    /// <summary>
    /// Returns null when there is no field, scope or reference; ReplaceReferences then does
    /// nothing.
    /// </summary>
    private CodeReplacer GetCodeReplacer()
    {
      if (_ActiveVariable == null)
        return null;
      LanguageElement scope = GetFieldScope();
      if (scope == null)
        return null;
      ReferenceSearcher finder = new ReferenceSearcher();
      LanguageElementCollection references = finder.FindReferences(scope, _ActiveVariable);
      if (references == null || references.Count == 0)
        return null;
      return GetCodeReplacer(references);
    }

    /// <summary>
    /// Set new name (_PropertyName) for all DocChange elements
    /// </summary>
    private DocChangeElementCollection CorrectChanges()
    {
      // Sets every text change's new text to the bare property name, so a this-qualified text from
      // GetReplaceText becomes the plain name.
      DocChangeElementCollection docChanges = _CodeReplacer.ValidDocChangeElements;
      for (int i = 0; i < docChanges.Count; i++)
      {
        DocChangeElement docChange = docChanges[i];
        if (docChange != null)
        {
          foreach (Change change in docChange.Changes)
          {
            SetTextChange textChange = change as SetTextChange;
            if (textChange != null)
              textChange.NewText = _PropertyName;
          }
        }
      }
      return docChanges;
    }

    #endregion

    #region ChangeRepresentor
    /// <summary>
    /// Hands the session only the changes the replacer holds as valid, or null when nothing was
    /// collected.
    /// </summary>
    private void crEncapsulateField_PrepareForStart(object sender, out IDocChangeElementCollection docChanges)
    {
      if (_CodeReplacer != null)
        docChanges = _CodeReplacer.ValidDocChangeElements;
      else
        docChanges = null;
    }
    private void crEncapsulateField_Started(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Drops the replacer once the session ends.
    /// </summary>
    private void crEncapsulateField_Stopped(object sender, EventArgs e)
    {
      _CodeReplacer = null;
    }
    #endregion

    /// <summary>
    /// Runs the same checks as the read-write provider, but read-only fields are allowed.
    /// </summary>
    private void rpEncapsulateFieldRO_CheckAvailability(object sender, CheckAvailabilityEventArgs ea)
    {
      ea.Availability = GetAvailability(ea, true);
    }

    /// <summary>
    /// Leaves availability unchanged when the Visual Studio refactoring is not available; otherwise
    /// applies the read-write checks.
    /// </summary>
    private void rpVSEncapsulateField_CheckAvailability(object sender, CheckContentAvailabilityEventArgs ea)
    {
      VSRefactorEncapsulateField codeRushFeature = new VSRefactorEncapsulateField();
      if (!codeRushFeature.IsAvailable())
        return;
      ea.Availability = GetAvailability(ea, false);
    }

    /// <summary>
    /// The edit itself is done by VSRefactorEncapsulateField, not by the generation code in this
    /// class.
    /// </summary>
    private void rpVSEncapsulateField_Apply(object sender, ApplyContentEventArgs ea)
    {
      VSRefactorEncapsulateField codeRushFeature = new VSRefactorEncapsulateField();
      codeRushFeature.Execute();
    }
    /// <summary>
    /// Excludes JavaScript; for other languages, the product manager decides by provider name.
    /// </summary>
    private void rpEncapsulateField_LanguageSupported(LanguageSupportedEventArgs ea)
    {
      string language = ea.LanguageID;
      ea.Handled = (language != "JavaScript")
                     && ProductManager.IsLanguageSupported(rpEncapsulateField.ProviderName, language);
    }

    private void rpVSEncapsulateField_LanguageSupported(LanguageSupportedEventArgs ea)
    {
      string language = ea.LanguageID;
      ea.Handled = (language != "JavaScript")
                     && ProductManager.IsLanguageSupported(rpVSEncapsulateField.ProviderName, language);
    }
  }
}
