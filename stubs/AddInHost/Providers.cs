// Stand-in for the IDE framework's code and refactoring providers, their event arguments and the
// host's UI strings. Not the real framework: the stand-in host (Host.cs) raises the events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DevExpress.CodeRush.Core.Replacement;
using DevExpress.CodeRush.StructuralParser;
using DevExpress.Refactor.Core;

namespace DevExpress.CodeRush.Core
{
    /// <summary>
    /// Providers keep their designer-set properties and expose internal Raise methods, so the host
    /// decides when CheckAvailability, PreparePreview, HidePreview, SetUp, Apply and TearDown fire.
    /// When Register is set, EndInit passes the provider to Host.Register. Deactivate raises
    /// TearDown only if the provider is active, and RaiseTearDown sets TornDown before invoking any
    /// handler. The host fills the event-argument classes with the document, the caret element and
    /// the selection. PrepareContentPreviewEventArgs turns each preview call into a line of text
    /// instead of drawing it.
    /// </summary>
    public delegate void LanguageSupportedEventHandler(LanguageSupportedEventArgs ea);
    public class LanguageSupportedEventArgs : EventArgs
    {
        public LanguageSupportedEventArgs(string languageID) { LanguageID = languageID; }
        public string LanguageID { get; }
        public bool Handled { get; set; }
    }

    public class CodeProvider : Component, ISupportInitialize
    {
        public CodeProvider() { }
        public CodeProvider(IContainer container) { container.Add(this); }

        public string ProviderName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string ActionHintText { get; set; }
        public string CodeIssueMessage { get; set; }
        public Image Image { get; set; }
        public bool AutoActivate { get; set; }
        public bool AutoUndo { get; set; }
        public bool NeedsSelection { get; set; }
        public bool Register { get; set; }
        public bool RequiresSubMenuChoice { get; set; }
        public bool SupportsAsyncMode { get; set; }
        public List<string> SolvedIssues { get; } = new List<string>();
        public bool IsActive { get; private set; }
        internal bool TornDown;

        public event LanguageSupportedEventHandler LanguageSupported;
        public event CheckAvailabilityEventHandler CheckAvailability;
        public event PrepareRefactoringPreviewEventHandler PreparePreview;
        public event HideRefactoringPreviewEventHandler HidePreview;
        public event SetUpRefactoringEventHandler SetUp;
        public event ApplyRefactoringEventHandler Apply;
        public event TearDownRefactoringEventHandler TearDown;

        public void Activate() => IsActive = true;
        public void Deactivate()
        {
            if (!IsActive) return;
            IsActive = false;
            RaiseTearDown();
        }

        void ISupportInitialize.BeginInit() { }
        /// <summary>A provider whose Register is true registers with the host when its initialization ends.</summary>
        void ISupportInitialize.EndInit()
        {
            if (Register) Host.Register(this);
        }

        /// <summary>Handlers of LanguageSupported set Handled; a provider with none is offered in every language.</summary>
        public bool IsOffered(string languageID)
        {
            if (LanguageSupported == null) return true;
            var ea = new LanguageSupportedEventArgs(languageID);
            LanguageSupported(ea);
            return ea.Handled;
        }
        internal void RaiseCheckAvailability(CheckContentAvailabilityEventArgs ea) => CheckAvailability?.Invoke(this, ea);
        internal void RaisePreparePreview(PrepareContentPreviewEventArgs ea) => PreparePreview?.Invoke(this, ea);
        internal void RaiseHidePreview() => HidePreview?.Invoke(this, new HideContentPreviewEventArgs());
        internal void RaiseSetUp() => SetUp?.Invoke(this, new SetUpRefactoringEventArgs());
        internal void RaiseApply(ApplyContentEventArgs ea) => Apply?.Invoke(this, ea);
        internal void RaiseTearDown()
        {
            TornDown = true;
            TearDown?.Invoke(this, new TearDownRefactoringEventArgs());
        }
    }
}

namespace DevExpress.Refactor.Core
{
    using DevExpress.CodeRush.Core;

    public class RefactoringProvider : CodeProvider
    {
        public RefactoringProvider(IContainer container) : base(container) { }
    }

    public delegate void CheckAvailabilityEventHandler(object sender, CheckContentAvailabilityEventArgs ea);
    public delegate void PrepareRefactoringPreviewEventHandler(object sender, PrepareContentPreviewEventArgs ea);
    public delegate void HideRefactoringPreviewEventHandler(object sender, HideContentPreviewEventArgs ea);
    public delegate void SetUpRefactoringEventHandler(object sender, SetUpRefactoringEventArgs ea);
    public delegate void ApplyRefactoringEventHandler(object sender, ApplyContentEventArgs ea);
    public delegate void TearDownRefactoringEventHandler(object sender, TearDownRefactoringEventArgs ea);

    /// <summary>What the host hands every provider event: the document, the element at the caret, the selection.</summary>
    public class ProviderEventArgs : EventArgs
    {
        public TextDocument TextDocument { get; internal set; }
        public LanguageElement Element { get; internal set; }
        public LanguageElement CodeActive => Element;
        public string ActiveLanguage { get; internal set; }
        public SourcePoint Caret { get; internal set; }
        public SourceRange SelectionRange { get; internal set; } = SourceRange.Empty;
        public bool SelectionExists => !SelectionRange.IsEmpty;
    }

    public enum RefactoringAvailability { Unavailable, Available }

    /// <summary>Available and Availability are one value seen two ways, unavailable until set.</summary>
    public class CheckAvailabilityEventArgs : ProviderEventArgs
    {
        public RefactoringAvailability Availability { get; set; }
        public bool Available
        {
            get => Availability == RefactoringAvailability.Available;
            set => Availability = value ? RefactoringAvailability.Available : RefactoringAvailability.Unavailable;
        }
    }
    public class CheckContentAvailabilityEventArgs : CheckAvailabilityEventArgs { }
    public class ApplyRefactoringEventArgs : ProviderEventArgs { }
    public class ApplyContentEventArgs : ApplyRefactoringEventArgs { }
    public class HideContentPreviewEventArgs : EventArgs { }
    public class SetUpRefactoringEventArgs : EventArgs { }
    public class TearDownRefactoringEventArgs : EventArgs { }

    /// <summary>Records the preview calls for the host to print.</summary>
    public class PrepareContentPreviewEventArgs : ProviderEventArgs
    {
        public List<string> Preview { get; } = new List<string>();
        public void AddStrikethrough(SourceRange range) => Preview.Add("strike " + range);
        public void AddCodePreview(SourcePoint point, string code) => Preview.Add("code at " + point + ": " + code);
        public void AddPreviewForChanges(FileChangeCollection changes)
        {
            foreach (FileChange change in changes)
                Preview.Add("change " + change.Range + ": " + change.Text);
        }
    }

    public class RefactoringContext
    {
        public RefactoringContext(ProviderEventArgs ea)
        {
            Selection = new SelectionContext { Exists = ea.SelectionExists, LogicalRange = ea.SelectionRange };
            Caret = new CaretContext { SourcePoint = ea.Caret };
        }
        public SelectionContext Selection { get; }
        public CaretContext Caret { get; }
        public class SelectionContext
        {
            public bool Exists;
            public SourceRange LogicalRange;
        }
        public class CaretContext
        {
            public SourcePoint SourcePoint;
        }
    }

    /// <summary>The IDE's own C# refactoring, not rebuilt: available in C# documents; Execute records
    /// the IDE command it would run, with the caret, for the host to print.</summary>
    public class VSRefactorEncapsulateField
    {
        public bool IsAvailable() => Host.ActiveDocument?.LanguageID == "CSharp";
        public void Execute() => Host.Log.Add("IDE command: Refactor.EncapsulateField at " + Host.ActiveDocument?.Caret);
    }

    /// <summary>The host's UI strings: the texts that the providers' designer code carries.</summary>
    public static class UI
    {
        public static class EncapsulateField
        {
            public static string Name => "Encapsulate Field";
            public static string Description => "Encapsulates a field into a read-write property and replaces all occurrences of this field throughout the class with the newly declared property.";
            public static string DeclareAtTarget => "<b>Place the Property</b> at the target location.";
            public static string TargetingTitle => "Encapsulate Field -- Targeting";
        }
        public static class EncapsulateFieldReadOnly
        {
            public static string Name => "Encapsulate Field (read-only)";
            public static string Description => "Encapsulates a field into a read-only property and replaces all occurrences of this field throughout the class with the newly declared property.";
        }
        public static class VisualStudioCSRefactoring
        {
            public static string Description => "This C# refactoring is part of Visual Studio.";
        }
        public static class ShortCutHint
        {
            public static string Key => "Key";
            public static string Behavior => "Behavior";
            public static string UndefinedText => string.Empty;
            public static string OrText => string.Empty;
        }
        public static class RemoveValueComparisonOperator
        {
            public static string Name => "Remove Comparison Operator";
            public static string Description => "Removes the comparison operator";
            public static string ActionHintText => "Remove comparison operator";
        }
        public static class MergeDuplicateLocalDeclarations
        {
            public static string Name => "Merges Duplicate Variabler Declarations";
            public static string Description => "Merges duplicate variabler declarations";
            public static string ActionHintText => "Merges duplicate variabler declarations";
        }
        public static class RemoveSuspiciousThisQualifier
        {
            public static string Name => "Replace “this” with Local Variable";
            public static string Description => "Replaces the suspicious use of the “this” qualifier in the inner function with a new local variable declared (and assigned) in the outer scope.";
            public static string ActionHintText => "Replace “this” with Local Variable";
        }
    }

    public static class SharedText
    {
        public static string Refactoring => null;
        public static string MoveTargetPickerUp => "Move the target picker <b>up</b>.";
        public static string MoveTargetPickerDown => "Move the target picker <b>down</b>.";
        public static string CancelThisRefactoring => "<b>Cancel</b> this refactoring.";
    }
}
