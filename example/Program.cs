// The host's part: loads the plug-ins into the stand-in host, then lists them, runs one provider
// on files, or commits an options page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.StructuralParser;
using DevExpress.DXCore.Controls.XtraEditors;

static class Program
{
    static int Main(string[] args)
    {
        // Load comes first because every branch below reads Host.Providers or
        // Host.OptionsPageTypes, and Unload in the finally block pairs with it.
        Host.Load(typeof(Refactor_Declarations.MakeReadOnlyPlugIn).Assembly);
        try
        {
            // No arguments lists what was loaded, "--options" as the first argument commits a
            // page, and any other first argument is taken as a provider name.
            if (args.Length == 0)
                return List();
            if (args[0] == "--options")
                return Options(args.Skip(1).ToList());
            return RunProvider(args);
        }
        finally
        {
            // Unload runs in finally, so it happens on every way out of Main: a normal return, a
            // usage return of 1, or an exception from a provider or from File.ReadAllText.
            Host.Unload();
        }
    }

    static int List()
    {
        Console.WriteLine("Providers:");
        foreach (CodeProvider provider in Host.Providers)
            Console.WriteLine("  " + provider.ProviderName + " | " + provider.DisplayName + " | " + provider.Description);
        Console.WriteLine("Options pages:");
        // Each page type must have public static parameterless GetCategory and GetPageName
        // methods. Invoke with a null target works only on static methods, and GetMethod gives
        // null for a type that lacks one, which then throws.
        foreach (Type page in Host.OptionsPageTypes)
            Console.WriteLine("  " + page.GetMethod("GetCategory").Invoke(null, null) + "\\" + page.GetMethod("GetPageName").Invoke(null, null));
        return 0;
    }

    static int RunProvider(string[] args)
    {
        CodeProvider provider = Host.Providers.FirstOrDefault(p => p.ProviderName == args[0]);
        // The file group is greedy, so only the last two or four colon-separated numbers are taken
        // as positions. For example, "C:\a.cs:3:5" keeps "C:\a.cs" as the file. Groups 4 and 5
        // succeed only when a "-line:col" end is given.
        Match location = Regex.Match(args.Length > 1 ? args[1] : "", @"^(.+):(\d+):(\d+)(?:-(\d+):(\d+))?$");
        // An unknown provider name and a location that fails the pattern both print the usage text
        // and return 1 before any file is opened.
        if (provider == null || !location.Success)
        {
            Console.Error.WriteLine("usage: \"<provider name>\" <file>:<line>:<col>[-<line>:<col>] [<file> ...]");
            Console.Error.WriteLine("providers: " + string.Join(", ", Host.Providers.Select(p => p.ProviderName)));
            return 1;
        }
        // The file in the location is opened first, then every argument from the third on. Each is
        // read whole from disk.
        foreach (string file in new[] { location.Groups[1].Value }.Concat(args.Skip(2)))
            Host.Open(file, File.ReadAllText(file));
        // Positions are taken as written. For example, "a.cs:3:5-3:9" gives caret (3,5) and a
        // selection from (3,5) to (3,9). Without the end part, the selection is SourceRange.Empty.
        var caret = new SourcePoint(int.Parse(location.Groups[2].Value), int.Parse(location.Groups[3].Value));
        SourceRange selection = location.Groups[4].Success
            ? new SourceRange(caret, new SourcePoint(int.Parse(location.Groups[4].Value), int.Parse(location.Groups[5].Value)))
            : SourceRange.Empty;
        ProviderRun run = Host.Run(provider, caret, selection);
        Console.WriteLine("Language: " + run.Language);
        Console.WriteLine("Offered: " + (run.Offered ? "yes" : "no"));
        Console.WriteLine("Available: " + (run.Available ? "yes" : "no"));
        if (run.Preview.Count > 0)
            Console.WriteLine("Preview:" + string.Concat(run.Preview.Select(p => Environment.NewLine + "  " + p)));
        // Host.Log is printed after the summary and the preview, and before the texts of the
        // changed documents.
        foreach (string line in Host.Log)
            Console.WriteLine(line);
        foreach (TextDocument document in run.Changed)
            Console.Write("--- " + document.FilePath + " after Apply:" + Environment.NewLine + document.Text + Environment.NewLine);
        // This line appears only when the provider was available yet changed nothing, not when it
        // was unavailable.
        if (run.Available && run.Changed.Count == 0)
            Console.WriteLine("No document changed.");
        return 0;
    }

    static int Options(List<string> args)
    {
        // A missing page name and a name that CreateOptionsPage does not resolve to a page both
        // print the usage text and return 1.
        OptionsPage page = args.Count > 0 ? Host.CreateOptionsPage(args[0]) : null;
        if (page == null)
        {
            Console.Error.WriteLine("usage: --options \"<page name>\" [--defaults] [<control name> ...]");
            Console.Error.WriteLine("pages: " + string.Join(", ", Host.OptionsPageTypes.Select(t => t.GetMethod("GetPageName").Invoke(null, null))));
            return 1;
        }
        // Only CheckEdit controls can be named. The first name that matches none stops with code 1
        // before anything is committed.
        var edits = page.Controls.OfType<CheckEdit>().ToList();
        var clicks = new List<CheckEdit>();
        foreach (string name in args.Skip(1).Where(a => a != "--defaults"))
        {
            CheckEdit edit = edits.FirstOrDefault(e => e.Name == name);
            if (edit == null)
            {
                Console.Error.WriteLine("unknown control " + name + "; controls: " + string.Join(", ", edits.Select(e => e.Name)));
                return 1;
            }
            clicks.Add(edit);
        }
        // clicks keeps the order given and any duplicates, so a control named twice is passed
        // twice. "--defaults" may stand anywhere after the page name.
        Host.CommitOptionsPage(page, args.Contains("--defaults"), clicks);
        // The page type must have a public static parameterless LoadOptions. Its result is read
        // back after the commit, and each public instance property is printed on its own line.
        object options = page.GetType().GetMethod("LoadOptions", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null).Invoke(null, null);
        foreach (PropertyInfo property in options.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            Console.WriteLine(property.Name + " " + NameOf(property.GetValue(options, null)));
        return 0;
    }

    /// <summary>An enum value by the first name declared for it, so values with several names print alike.</summary>
    static string NameOf(object value) =>
        value is Enum ? Enum.GetNames(value.GetType()).First(n => Enum.Parse(value.GetType(), n).Equals(value)) : value.ToString();
}
