/*
 * Runs the "Make Read-only" provider on a small class with four field declarations. It checks the
 * preview and the edited text, the cases it refuses, and how a selection affects availability.
 */
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.StructuralParser;
using Xunit;

namespace Refactor_Declarations.Tests
{
    public class MakeReadOnlyTests : HostTest
    {
        /// <summary>
        /// Columns used below: 3:9 is "count", 4:20 is "name", 5:9 is "a" in the list "a, b", 6:16
        /// is "total", and 1:2 is inside "class".
        /// </summary>
        static readonly string Counter = Lines("class Counter", "{", "    int count;", "    private string name = \"x\";", "    int a, b;", "    static int total = 5;", "}");

        /// <summary>
        /// Hides the base Run with the provider and the Counter file fixed.
        /// </summary>
        static ProviderRun Run(int line, int column) => Run("Make Read-only", line, column, ("Counter.cs", Counter));

        [Fact]
        public void MakesAFieldReadOnly()
        {
            ProviderRun run = Run(3, 9);
            Assert.True(run.Available);
            // The struck range 3:5-3:15 covers "int count;", and its replacement starts at the
            // same column.
            Assert.Equal(new[] { "strike 3:5-3:15", "code at 3:5: readonly int count;" }, run.Preview);
            Assert.Equal(Counter.Replace("    int count;", "    readonly int count;"), Host.ActiveDocument.Text);
        }

        [Fact]
        public void RefusesADeclarationListAndAnElementThatIsNoField()
        {
            Assert.False(Run(5, 9).Available);
            Host.CloseAll();
            Assert.False(Run(1, 2).Available);
            // A refused run must leave the document untouched.
            Assert.Equal(Counter, Host.ActiveDocument.Text);
        }

        [Fact]
        public void ASelectionMustBeExactlyTheName()
        {
            Host.Open("Counter.cs", Counter);
            CodeProvider provider = Provider("Make Read-only");
            // 3:9-3:12 selects only "cou". 3:9-3:14 covers all of "count", which is the only
            // selection accepted.
            Assert.False(Host.Run(provider, new SourcePoint(3, 9), new SourceRange(3, 9, 3, 12)).Available);
            Assert.True(Host.Run(provider, new SourcePoint(3, 9), new SourceRange(3, 9, 3, 14)).Available);
        }

        [Fact]
        public void StaticAndInitializedFieldsKeepTheirModifiersAndInitializer()
        {
            Run(4, 20);
            Assert.Equal("    private readonly string name = \"x\";", Host.ActiveDocument.GetLine(4));
            Host.CloseAll();
            Run(6, 16);
            // readonly goes after any existing modifiers, and the initializer stays.
            Assert.Equal("    static readonly int total = 5;", Host.ActiveDocument.GetLine(6));
        }
    }
}
