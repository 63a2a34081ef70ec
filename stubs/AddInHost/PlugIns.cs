// Stand-in for the IDE framework's plug-in classes and the UI components they hold (hints, the
// target picker, the change representor). Not the real framework: hints show nothing, and the
// stand-in host (Host.cs) plays the user's part for the picker and the representor.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.Core.Replacement;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.CodeRush.StructuralParser;

namespace DevExpress.CodeRush.Core
{
    /// <summary>
    /// Most components here only keep the properties their designer code sets. The logic sits in
    /// two places. TargetPicker works out its location from the siblings in the element's parent
    /// Nodes list, and stores itself in Host.PendingPicker so that the host can later call Accept
    /// or Cancel. InteractiveChangeRepresentor.Start runs PrepareForStart, Started, every change's
    /// Apply and Stopped in one synchronous pass, and skips the changes when no handler supplies
    /// them.
    /// </summary>
    public delegate void OptionsChangedEventHandler(OptionsChangedEventArgs ea);
    public class OptionsChangedEventArgs : EventArgs
    {
        public OptionsChangedEventArgs(IEnumerable<Type> pages) { OptionsPages = pages.ToList(); }
        public List<Type> OptionsPages { get; }
    }

    public class PlugInDescription { }
    public enum AnimationSpeed { Normal }
    public enum BehaviorIcon { KeyboardDown, LeftClick, RightClick }
    public enum RowStyle { Normal, AlternatingRow, CaptionBelow }

    public class InsertionPoint
    {
        public Color ArrowFillColor { get; set; }
        public int ArrowFillOpacity { get; set; }
        public Color ArrowLineColor { get; set; }
        public Color LineColor { get; set; }
        public int LineOpacity { get; set; }
    }

    public class ShortcutsHintRow
    {
        public string ActionName { get; set; }
        public string Behavior { get; set; }
        public BehaviorIcon Icon { get; set; }
        public string RowName { get; set; }
        public RowStyle RowStyle { get; set; }
    }

    public class ShortcutsHint : Component
    {
        public ShortcutsHint(IContainer container) { container.Add(this); }
        public AnimationSpeed AnimationSpeed { get; set; }
        public string Behavior { get; set; }
        public string FeatureDetail { get; set; }
        public string Key { get; set; }
        public string Title { get; set; }
        public string UserGuidePage { get; set; }
        public string UndefinedText { get; set; }
        public string OrText { get; set; }
        public List<ShortcutsHintRow> Shortcuts { get; } = new List<ShortcutsHintRow>();
        public void ChangeBehaviorDescription(string actionName, string behavior)
        {
            foreach (ShortcutsHintRow row in Shortcuts.Where(r => r.ActionName == actionName))
                row.Behavior = behavior;
        }
    }

    public class BigFeedback : Component
    {
        public BigFeedback(IContainer container) { container.Add(this); }
        public string Text { get; set; }
    }
}

namespace DevExpress.CodeRush.PlugInCore
{
    public class StandardPlugIn : Component, ISupportInitialize
    {
        public event OptionsChangedEventHandler OptionsChanged;
        public virtual void InitializePlugIn() { }
        public virtual void FinalizePlugIn() { }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
        internal void RaiseOptionsChanged(OptionsChangedEventArgs ea) => OptionsChanged?.Invoke(ea);
    }

    public class ActionHint : Component, ISupportInitialize
    {
        public ActionHint(IContainer container) { container.Add(this); }
        public Color Color { get; set; }
        public string Feature { get; set; }
        public string OptionsPath { get; set; }
        public bool ResetDisplayCountOnStartup { get; set; }
        public string Text { get; set; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class TargetPickerLocation
    {
        public SourcePoint SourcePoint { get; internal set; }
        public LanguageElement TopElement { get; internal set; }
        public LanguageElement BottomElement { get; internal set; }
    }

    public delegate void TargetSelectedEventHandler(object sender, TargetSelectedEventArgs ea);
    public class TargetSelectedEventArgs : EventArgs
    {
        public TargetSelectedEventArgs(TargetPickerLocation location) { Location = location; }
        public TargetPickerLocation Location { get; }
    }

    /// <summary>Offers a target between members; the host accepts or cancels it for the user.</summary>
    public class TargetPicker : Component, ISupportInitialize
    {
        public TargetPicker(IContainer container) { container.Add(this); }
        public object BigHint { get; set; }
        public string Code { get; set; }
        public InsertionPoint InsertionPoint { get; set; }
        public bool IsModalMode { get; set; }
        public ShortcutsHint ShortcutsHint { get; set; }
        public TargetPickerLocation Location { get; private set; }
        public event EventHandler Canceled;
        public event TargetSelectedEventHandler TargetSelected;
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        /// <summary>Puts the target just before the element.</summary>
        public void Start(TextView view, LanguageElement element)
        {
            Location = new TargetPickerLocation
            {
                TopElement = Sibling(element, -1),
                BottomElement = element,
                SourcePoint = new SourcePoint(element.Range.Start.Line, 1),
            };
            Host.PendingPicker = this;
        }

        /// <summary>Moves the target past its bottom element.</summary>
        public void MoveDown()
        {
            LanguageElement top = Location.BottomElement;
            if (top == null) return;
            LanguageElement bottom = Sibling(top, 1);
            Location = new TargetPickerLocation
            {
                TopElement = top,
                BottomElement = bottom,
                SourcePoint = bottom == null ? top.Range.End : new SourcePoint(bottom.Range.Start.Line, 1),
            };
        }

        static LanguageElement Sibling(LanguageElement element, int step)
        {
            NodeList siblings = element.Parent?.Nodes;
            int index = (siblings?.IndexOf(element) ?? -1) + step;
            return siblings != null && index >= 0 && index < siblings.Count ? siblings[index] : null;
        }

        internal void Accept() => TargetSelected?.Invoke(this, new TargetSelectedEventArgs(Location));
        internal void Cancel() => Canceled?.Invoke(this, EventArgs.Empty);
    }

    public delegate void ChangeRepresentorPrepareEventHandler(object sender, out IDocChangeElementCollection docChanges);
}

namespace DevExpress.Refactor.Core
{
    /// <summary>Raises PrepareForStart and Started, accepts each change in turn as the user would,
    /// applying it, and raises Stopped.</summary>
    public class InteractiveChangeRepresentor : Component, ISupportInitialize
    {
        public bool IsPaused { get; set; }
        public bool LeaveMarkers { get; set; }
        public event EventHandler Started;
        public event ChangeRepresentorPrepareEventHandler PrepareForStart;
        public event EventHandler Stopped;
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        public void Start()
        {
            IDocChangeElementCollection docChanges = null;
            PrepareForStart?.Invoke(this, out docChanges);
            Started?.Invoke(this, EventArgs.Empty);
            if (docChanges != null)
                foreach (DocChangeElement docChange in docChanges)
                    docChange.Apply();
            Stopped?.Invoke(this, EventArgs.Empty);
        }
    }
}
