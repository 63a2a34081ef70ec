// The stand-in host: loads the plug-ins, keeps the open documents and their parse, and plays the
// IDE's and the user's part when a provider runs or an options page is committed. Not the real IDE.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.CodeRush.PlugInCore;
using DevExpress.CodeRush.StructuralParser;
using DevExpress.DXCore.Controls.XtraEditors;
using DevExpress.Refactor.Core;

namespace DevExpress.CodeRush.Core
{
    /// <summary>What one run of a provider showed.</summary>
    public class ProviderRun
    {
        public string Language;
        public bool Offered;
        public bool Available;
        public List<string> Preview = new List<string>();
        public List<TextDocument> Changed = new List<TextDocument>();
    }

    public static class Host
    {
        public static List<StandardPlugIn> PlugIns { get; } = new List<StandardPlugIn>();
        public static List<CodeProvider> Providers { get; } = new List<CodeProvider>();
        public static List<Type> OptionsPageTypes { get; } = new List<Type>();
        public static List<TextDocument> Documents { get; } = new List<TextDocument>();
        public static TextDocument ActiveDocument => Documents.FirstOrDefault();
        /// <summary>What the host would show the user: IDE commands handed over.</summary>
        public static List<string> Log { get; } = new List<string>();
        /// <summary>Whether the user cancels a target picker instead of accepting it.</summary>
        public static bool CancelPicker { get; set; }
        internal static TargetPicker PendingPicker;
        static SolutionElement _Solution = new SolutionElement();

        /// <summary>One solution element holds every open document.</summary>
        public static SolutionElement Solution => _Solution;

        internal static void Register(CodeProvider provider)
        {
            if (!Providers.Contains(provider)) Providers.Add(provider);
        }

        /// <summary>Creates and initializes each plug-in class of the assembly and finds its options pages.</summary>
        public static void Load(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(StandardPlugIn).IsAssignableFrom(t)))
            {
                var plugIn = (StandardPlugIn)Activator.CreateInstance(type);
                plugIn.InitializePlugIn();
                PlugIns.Add(plugIn);
            }
            OptionsPageTypes.AddRange(assembly.GetTypes().Where(t => !t.IsAbstract && typeof(OptionsPage).IsAssignableFrom(t)));
        }

        public static void Unload()
        {
            foreach (StandardPlugIn plugIn in PlugIns)
            {
                plugIn.FinalizePlugIn();
                plugIn.Dispose();
            }
            PlugIns.Clear();
            Providers.Clear();
            OptionsPageTypes.Clear();
            CloseAll();
        }

        /// <summary>Opens a document and parses it; the first one opened is the active one.</summary>
        public static TextDocument Open(string path, string text)
        {
            var document = new TextDocument(path, text);
            Documents.Add(document);
            document.Parse();
            Bind();
            return document;
        }

        public static void CloseAll()
        {
            Documents.Clear();
            Log.Clear();
            PendingPicker = null;
            CancelPicker = false;
            Bind();
        }

        public static void ParseIfTextChanged()
        {
            bool changed = false;
            foreach (TextDocument document in Documents.Where(d => d.TextChangedSinceParse))
            {
                document.Parse();
                changed = true;
            }
            if (changed) Bind();
        }

        static void Bind()
        {
            Parsing.Bind(Documents.Select(d => d.FileNode));
            _Solution = new SolutionElement();
            foreach (TextDocument document in Documents)
                _Solution.AddNode(document.FileNode);
        }

        /// <summary>The innermost element whose range holds the point; among declarators sharing a
        /// range, the one whose name holds it.</summary>
        public static LanguageElement ElementAt(TextDocument document, SourcePoint point)
        {
            LanguageElement element = document?.FileNode;
            while (element != null)
            {
                var holding = element.Nodes.Where(n => n.Range.Contains(point)).ToList();
                LanguageElement next = holding.FirstOrDefault(n => n.NameRange.Contains(point)) ?? holding.FirstOrDefault();
                if (next == null) break;
                element = next;
            }
            return element;
        }

        /// <summary>Runs the provider on the active document as the IDE does: LanguageSupported,
        /// CheckAvailability, PreparePreview, HidePreview, SetUp, Apply, TearDown.</summary>
        public static ProviderRun Run(CodeProvider provider, SourcePoint caret, SourceRange selection)
        {
            TextDocument document = ActiveDocument;
            document.Selection = selection ?? SourceRange.Empty;
            document.Caret = document.Selection.IsEmpty ? caret : document.Selection.End;
            var before = Documents.ToDictionary(d => d, d => d.Text);
            var run = new ProviderRun { Language = document.LanguageID };
            run.Offered = provider.IsOffered(document.LanguageID);
            if (!run.Offered) return run;
            LanguageElement element = ElementAt(document, document.Selection.IsEmpty ? caret : document.Selection.Start);
            T Fill<T>(T ea) where T : ProviderEventArgs
            {
                ea.TextDocument = document;
                ea.Element = element;
                ea.ActiveLanguage = CodeRush.Language.GetLanguageID(element);
                ea.Caret = document.Caret;
                ea.SelectionRange = document.Selection;
                return ea;
            }
            var check = Fill(new CheckContentAvailabilityEventArgs());
            provider.RaiseCheckAvailability(check);
            run.Available = check.Available;
            if (!run.Available) return run;
            var preview = Fill(new PrepareContentPreviewEventArgs());
            provider.RaisePreparePreview(preview);
            run.Preview = preview.Preview;
            provider.RaiseHidePreview();
            provider.TornDown = false;
            provider.RaiseSetUp();
            provider.RaiseApply(Fill(new ApplyContentEventArgs()));
            TargetPicker picker = PendingPicker;
            PendingPicker = null;
            if (picker != null && CancelPicker) picker.Cancel();
            else picker?.Accept();
            if (!provider.IsActive && !provider.TornDown) provider.RaiseTearDown();
            run.Changed = Documents.Where(d => d.Text != before[d]).ToList();
            return run;
        }

        /// <summary>The options page of that name, created as the Options dialog does, or null.</summary>
        public static OptionsPage CreateOptionsPage(string pageName) =>
            OptionsPageTypes.Select(t => (OptionsPage)Activator.CreateInstance(t)).FirstOrDefault(p => p.PageName == pageName);

        /// <summary>Prepares the page from its storage, restores defaults when asked, clicks each
        /// check box, commits, and raises OptionsChanged on every loaded plug-in.</summary>
        public static void CommitOptionsPage(OptionsPage page, bool restoreDefaults, IEnumerable<CheckEdit> clicks)
        {
            using (DecoupledStorage storage = CodeRush.Options.GetStorage(page.Category, page.PageName))
            {
                page.Prepare(storage);
                if (restoreDefaults) page.RestoreDefaultValues();
                foreach (CheckEdit edit in clicks)
                    edit.PerformClick();
                page.Commit(storage);
            }
            foreach (StandardPlugIn plugIn in PlugIns)
                plugIn.RaiseOptionsChanged(new OptionsChangedEventArgs(new[] { page.GetType() }));
        }
    }
}
