/*
 * Drives both options pages through the host: it creates a page, checks named CheckEdit controls,
 * commits, and reads the saved values back through LoadOptions. Each test starts from the fresh
 * settings folder set by the HostTest constructor, so values written in one test cannot leak into
 * another. Some tests first write conflicting values straight into storage to see how a commit
 * resolves them.
 */
using System;
using System.Linq;
using DevExpress.CodeRush.Core;
using DevExpress.DXCore.Controls.XtraEditors;
using Xunit;

namespace Refactor_Declarations.Tests
{
    public class OptionsTests : HostTest
    {
        static OptionsPage Page(string name) => Host.CreateOptionsPage(name);
        /// <summary>
        /// Controls are found by their Name, and Single makes a missing or repeated name fail the
        /// test.
        /// </summary>
        static CheckEdit Edit(OptionsPage page, string name) => page.Controls.OfType<CheckEdit>().Single(c => c.Name == name);
        static void Commit(OptionsPage page, params string[] clicks) => Host.CommitOptionsPage(page, false, clicks.Select(c => Edit(page, c)));

        [Fact]
        public void TheEncapsulateFieldPageStoresWhatIsClickedAndThePlugInFollowsIt()
        {
            OptionsPage page = Page("Encapsulate Field");
            Commit(page, "rbBelow", "rbAutomatic", "cbUseSourceVisibility");
            var plugIn = Host.PlugIns.OfType<EncapsulateFieldPlugIn>().Single();
            // The commit must reach both the freshly loaded storage and the running plug-in's
            // Options.
            foreach (EncapsulateFieldOptions options in new[] { OptEncapsulateField.LoadOptions(), plugIn.Options })
            {
                Assert.Equal(MemberPosition.Below, options.PropertyPosition);
                Assert.Equal(ReplaceMethod.Automatic, options.ReplaceMethod);
                Assert.True(options.UseSourceVisibility);
                // These two visibility flags are asserted even though neither was clicked.
                Assert.True(options.ChangeFieldVisibility);
                Assert.False(options.FieldVisibilityAccordingOptions);
            }
        }

        [Fact]
        public void TheSplitInitializationPageStoresWhatIsClicked()
        {
            Commit(Page("Split Initialization from Declaration"), "rbNearReference", "cbInsertLine");
            SplitInitializationFromDeclarationOptions options = OptSplitInitializationFromDeclaration.LoadOptions();
            Assert.False(options.BelowDeclaration);
            Assert.True(options.NearReference);
            Assert.True(options.InsertLine);
        }

        [Fact]
        public void StoredBelowDeclarationAndNearReferenceLeaveOneChecked()
        {
            // Both mutually exclusive flags are stored as true before the page is opened.
            using (DecoupledStorage storage = OptSplitInitializationFromDeclaration.Storage)
                new SplitInitializationFromDeclarationOptions { BelowDeclaration = true, NearReference = true }.Save(storage);
            OptionsPage page = Page("Split Initialization from Declaration");
            Commit(page);
            SplitInitializationFromDeclarationOptions options = OptSplitInitializationFromDeclaration.LoadOptions();
            // Only exclusivity is checked: exactly one of the two is true afterwards, whichever it
            // is.
            Assert.NotEqual(options.BelowDeclaration, options.NearReference);
        }

        [Fact]
        public void FieldVisibilityAccordingOptionsWinsOverChangeFieldVisibility()
        {
            using (DecoupledStorage storage = OptEncapsulateField.Storage)
                new EncapsulateFieldOptions { ChangeFieldVisibility = true, FieldVisibilityAccordingOptions = true }.Save(storage);
            Commit(Page("Encapsulate Field"));
            EncapsulateFieldOptions options = OptEncapsulateField.LoadOptions();
            Assert.True(options.FieldVisibilityAccordingOptions);
            // With both flags stored as true, the commit keeps FieldVisibilityAccordingOptions and
            // clears ChangeFieldVisibility.
            Assert.False(options.ChangeFieldVisibility);
        }

        [Fact]
        public void PreparingAPageWithNoStorageThrows()
        {
            Assert.Throws<ArgumentNullException>(() => Page("Encapsulate Field").Prepare(null));
            Assert.Throws<ArgumentNullException>(() => Page("Split Initialization from Declaration").Prepare(null));
        }

        [Fact]
        public void RestoringDefaultsChangesTheControlsAndNotTheStorageUntilACommit()
        {
            // Stores Above and None first, so the defaults restored below differ from what is
            // stored.
            Commit(Page("Encapsulate Field"), "rbAbove", "rbNone");
            OptionsPage page = Page("Encapsulate Field");
            using (DecoupledStorage storage = OptEncapsulateField.Storage)
                page.Prepare(storage);
            page.RestoreDefaultValues();
            Assert.True(Edit(page, "rbUsePicker").Checked);
            Assert.True(Edit(page, "rbManual").Checked);
            // RestoreDefaultValues has changed only the controls, and storage still holds Above.
            Assert.Equal(MemberPosition.Above, OptEncapsulateField.LoadOptions().PropertyPosition);
            Host.CommitOptionsPage(page, true, Enumerable.Empty<CheckEdit>());
            // Only after this commit do UsePicker and Manual reach storage.
            Assert.Equal(MemberPosition.UsePicker, OptEncapsulateField.LoadOptions().PropertyPosition);
            Assert.Equal(ReplaceMethod.Manual, OptEncapsulateField.LoadOptions().ReplaceMethod);
        }
    }
}
