/*
 * Copies entries and secret values through ClipboardManager and reads them back from the system
 * pasteboard. Pasted entries must be saved under a new group with fresh IDs, and secure copies
 * must be held and then cleared after ClearClipboardDelay ticks. Tests that copy several values
 * show that each read takes the next queued value, so GetText is part of what is tested, not just
 * a neutral check.
 */
using AppKit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests.RemoteDesktopManager
{
    public class ClipboardTests : DataSourceFixture
    {
        [Fact]
        public void CopiedEntriesArePastedUnderAGroupWithNewIds()
        {
            var first = new Connection { Name = "web", Group = @"Servers\Linux", Host = "web.example.test", UserName = "alice" };
            first.Web.UserName = "$USERNAME$@$HOST$";
            first.PasswordHistory.Add(new PasswordHistoryItem { Password = "old" });
            var second = new Connection { Name = "db", Group = @"Servers\Linux\Db", HostPort = 5432 };
            Save(first, second);

            ClipboardManager.Copy([first, second], [first, second], new ConnectionCopyParameters { ResolveVariables = true });
            Assert.True(ClipboardManager.CanPaste);
            Assert.Contains("<Name>web</Name>", ClipboardManager.GetText());
            // Pasting under Target replaces the common parent: Servers\Linux becomes Target and
            // Servers\Linux\Db becomes Target\Db. The copies get new IDs and no password history,
            // while the originals keep theirs.
            var pasted = ClipboardManager.Paste("Target");

            Assert.Equal(2, pasted.Length);
            var saved = dataSource.LoadConnections();
            Assert.Equal(4, saved.Count);
            var web = saved.Single(c => c.Name == "web" && c.ID != first.ID);
            Assert.Equal(("Target", "web.example.test", "alice@web.example.test"), (web.Group, web.Host, web.Web.UserName));
            Assert.Empty(web.PasswordHistory);
            Assert.Equal((@"Target\Db", 5432), saved.Where(c => c.Name == "db" && c.ID != second.ID).Select(c => (c.Group, c.HostPort)).Single());
            Assert.Single(Saved(first).PasswordHistory);
            Assert.Contains("2 entries imported.", output.ToString());

            // A plain copy keeps the entry's ID in the clipboard text; ChangeID replaces it.
            ClipboardManager.Copy([first], [first], new ConnectionCopyParameters());
            Assert.Contains(first.ID.ToString(), ClipboardManager.GetText());
            ClipboardManager.Copy([first], [first], new ConnectionCopyParameters { ChangeID = true });
            Assert.DoesNotContain(first.ID.ToString(), ClipboardManager.GetText());
        }

        [Fact]
        public void PasteWithNothingOnThePasteboardGivesNull()
        {
            NSPasteboard.GeneralPasteboard.ClearContents();

            Assert.False(ClipboardManager.CanPaste);
            Assert.Null(ClipboardManager.Paste("Target"));
        }

        [Fact]
        public void ASecureCopyIsHeldThenClearedAfterTheDelaysTicks()
        {
            // With a delay of 2, the secret survives two ticks and is cleared on the third. Until
            // then, anything else written to the clipboard is replaced by the secret within 700
            // ms.
            OptionManager.Options.ClearClipboardDelay = 2;

            Assert.True(ClipboardManager.Copy("s3cret"));
            ClipboardManager.SetText("something else");
            Thread.Sleep(700);
            Assert.Equal("s3cret", ClipboardManager.GetText());

            ClipboardManager.Tick();
            ClipboardManager.Tick();
            Assert.Equal("s3cret", ClipboardManager.GetText());
            ClipboardManager.Tick();
            Assert.Null(ClipboardManager.GetText());
            Thread.Sleep(700);
            Assert.Null(ClipboardManager.GetText());
        }

        [Fact]
        public void SeveralValuesArePastedOnceEachInOrder()
        {
            // Each value is handed out once, in order; after the last, the clipboard reads null.
            Assert.True(ClipboardManager.Copy([("user", false), ("pass", true)]));

            Assert.Equal("user", ClipboardManager.GetText());
            Assert.Equal("pass", ClipboardManager.GetText());
            Assert.Null(ClipboardManager.GetText());
        }

        [Fact]
        public void AnEmptyValueIsRefusedWithANotice()
        {
            // An empty value is refused. The default method reports it as a notice; the Legacy
            // method prints it in a different format.
            Assert.False(ClipboardManager.Copy(""));
            Assert.Contains("[notice] Clipboard: There is nothing to copy to the clipboard.", output.ToString());

            OptionManager.Options.ClipboardCopy = ClipboardCopyMethod.Legacy;
            Assert.False(ClipboardManager.Copy(""));
            Assert.Contains("== There is nothing to copy to the clipboard.", output.ToString());
        }
    }
}
