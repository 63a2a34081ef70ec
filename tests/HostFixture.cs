using System;
using System.IO;
using System.Linq;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.StructuralParser;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Refactor_Declarations.Tests
{
    /// <summary>Loads the plug-ins into the stand-in host for one test, with a fresh settings folder.</summary>
    public abstract class HostTest : IDisposable
    {
        protected HostTest()
        {
            Environment.SetEnvironmentVariable("ADDIN_HOST_SETTINGS", Path.Combine(Path.GetTempPath(), "addin-host-tests-" + Guid.NewGuid()));
            Host.Load(typeof(MakeReadOnlyPlugIn).Assembly);
        }

        public void Dispose() => Host.Unload();

        protected static CodeProvider Provider(string name) => Host.Providers.Single(p => p.ProviderName == name);

        /// <summary>Opens the files (the first is active) and runs the provider at line:col.</summary>
        protected static ProviderRun Run(string provider, int line, int column, params (string Path, string Text)[] files)
        {
            foreach (var file in files)
                Host.Open(file.Path, file.Text);
            return Host.Run(Provider(provider), new SourcePoint(line, column), SourceRange.Empty);
        }

        protected static string Lines(params string[] lines) => string.Join("\n", lines);
    }
}
