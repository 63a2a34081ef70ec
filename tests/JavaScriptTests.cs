/*
 * Runs three JavaScript code providers against one document at a time and checks their results by
 * comparing the active document's text with the source string edited by plain string replacement.
 * Apply and Available both close every open document first, so the file just opened is the only
 * one and is active. Apply also asserts that the provider was available, because otherwise the
 * returned text would just be the unchanged input.
 */
using DevExpress.CodeRush.Core;
using Xunit;

namespace Refactor_Declarations.Tests
{
    public class JavaScriptTests : HostTest
    {
        /// <summary>
        /// These strings must match ProviderName exactly, since the base class picks the provider
        /// with Single.
        /// </summary>
        const string RemoveOperator = "Remove Comparison Operator";
        const string Merge = "Merges Duplicate Variabler Declarations";
        const string ReplaceThis = "Replace “this” with Local Variable";

        static readonly string Check = Lines("function check(a, b) {", "    if (a === b) {", "        return a !== b;", "    }",
            "    if (a !== null) {", "        return 1;", "    }", "}");
        static readonly string Sum = Lines("function total(items) {", "    var sum = 0;", "    for (var i = 0; i < items.length; i++) {",
            "        var sum = sum + items[i];", "    }", "    var sum;", "    return sum;", "}");
        static readonly string Widget = Lines("function Widget() {", "    this.size = 10;", "    var self = this;",
            "    setTimeout(function () {", "        alert(this.size);", "    }, 100);", "}");

        static string Apply(string provider, string path, string text, int line, int column)
        {
            Host.CloseAll();
            Assert.True(Run(provider, line, column, (path, text)).Available);
            return Host.ActiveDocument.Text;
        }

        static bool Available(string provider, string path, string text, int line, int column)
        {
            Host.CloseAll();
            return Run(provider, line, column, (path, text)).Available;
        }

        [Fact]
        public void RemovesTheExactComparisonOperatorOfAnIfCondition()
        {
            Assert.Equal(Check.Replace("if (a === b)", "if (a == b)"), Apply(RemoveOperator, "check.js", Check, 2, 11));
            Assert.Equal(Check.Replace("if (a !== null)", "if (a != null)"), Apply(RemoveOperator, "check.js", Check, 5, 11));
        }

        [Fact]
        public void TheOperatorMustStandInItsIfsConditionInJavaScript()
        {
            // The caret is on an operator in a return statement, not in an if condition.
            Assert.False(Available(RemoveOperator, "check.js", Check, 3, 18));
            Host.CloseAll();
            Assert.False(Run(RemoveOperator, 1, 1, ("a.cs", "class A { }")).Offered);
            string page = "<html>\n<script>\n" + Check + "\n</script>\n</html>";
            Assert.Equal(page.Replace("if (a === b)", "if (a == b)"), Apply(RemoveOperator, "page.html", page, 4, 11));
        }

        [Fact]
        public void MergesDuplicateDeclarationsIntoTheFirst()
        {
            // Later duplicates keep only their assignment, and a bare declaration is deleted with
            // its line break.
            string expected = Sum.Replace("        var sum = sum", "        sum = sum").Replace("    var sum;\n", "");
            Assert.Equal(expected, Apply(Merge, "merge.js", Sum, 4, 13));
            Assert.Equal(expected, Apply(Merge, "merge.js", Sum, 6, 9));
            Assert.False(Available(Merge, "merge.js", Sum, 3, 14));
        }

        [Fact]
        public void ParametersCountAsDeclarations()
        {
            string text = Lines("function f(a) {", "    var a = 1;", "    return a;", "}");
            // The parameter is the first declaration, so the var declaration becomes a plain
            // assignment.
            Assert.Equal(text.Replace("    var a = 1;", "    a = 1;"), Apply(Merge, "f.js", text, 2, 9));
        }

        [Fact]
        public void ReplacesThisInAnInnerFunctionWithALocalOfTheOuterScope()
        {
            Assert.Equal(Widget.Replace("    var self = this;\n", "    var self = this;\n    var size = this.size;\n").Replace("alert(this.size)", "alert(size)"),
                Apply(ReplaceThis, "this.js", Widget, 5, 20));
            Assert.False(Available(ReplaceThis, "this.js", Widget, 2, 10));
            // this.color is never assigned in the outer function, so the provider is not
            // available.
            Assert.False(Available(ReplaceThis, "this.js", Widget.Replace("alert(this.size)", "alert(this.color)"), 5, 20));
        }

        [Fact]
        public void TheNewLocalAvoidsOuterNamesAndFollowsTheLastAssignmentBeforeTheInnerFunction()
        {
            string text = Lines("function Widget(size) {", "    this.size = size;", "    setTimeout(function () {", "        alert(this.size);",
                "    }, 100);", "    var later = 1;", "}");
            // The parameter size forces the name size1. The new local goes right after this.size
            // is assigned, and the declaration after the callback has no effect on that.
            Assert.Equal(Lines("function Widget(size) {", "    this.size = size;", "    var size1 = this.size;", "    setTimeout(function () {",
                "        alert(size1);", "    }, 100);", "    var later = 1;", "}"), Apply(ReplaceThis, "w.js", text, 4, 20));
        }
    }
}
