/*
 * Checks that loading the plug-in assembly registers exactly the expected provider names, gives
 * each provider an image, and registers two options page types.
 */
using System.Linq;
using DevExpress.CodeRush.Core;
using Xunit;

namespace Refactor_Declarations.Tests
{
    public class LoadingTests : HostTest
    {
        [Fact]
        public void LoadingThePlugInsRegistersTheSevenProvidersAndTheTwoPages()
        {
            var expected = new[] { "Make Read-only", "Merges Duplicate Variabler Declarations", "Replace “this” with Local Variable",
                "Remove Comparison Operator", "Encapsulate Field", "Encapsulate Field (read-only)", "Encapsulate Field (VS)" };
            // Both sides are sorted, so registration order does not matter.
            Assert.Equal(expected.OrderBy(n => n), Host.Providers.Select(p => p.ProviderName).OrderBy(n => n));
            Assert.All(Host.Providers, p => Assert.NotNull(p.Image));
            Assert.Equal(new[] { typeof(OptEncapsulateField), typeof(OptSplitInitializationFromDeclaration) },
                Host.OptionsPageTypes.OrderBy(t => t.Name));
        }
    }
}
