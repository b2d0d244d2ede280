/*
 * Exercises PlayListManager: saving, listing, renaming and deleting play lists; running them
 * against the current XML data source; reopening the last opened sessions; and indexing entries in
 * Spotlight and opening a search result. Sessions are opened through ConnectionManager and checked
 * in OpenedConnectionManager, and every test closes the sessions it opened. Prompts are answered
 * by console lines queued with Answer, and the administrator flag is set wherever entries are
 * opened.
 */
using AppKit;
using CoreSpotlight;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Foundation;
using Xunit;

namespace Tests.RemoteDesktopManager
{
    public class PlayListTests : DataSourceFixture
    {
        /// <summary>
        /// Builds a play list item for an entry of the fixture's data source in the given mode.
        /// </summary>
        ConnectionPlayListItem Item(Connection connection, OpenConnectionMode mode = OpenConnectionMode.Default) => new ConnectionPlayListItem(dataSource.ID, connection.ID, mode, null, 0);

        [Fact]
        public void PlayListsAreSavedListedRenamedAndDeleted()
        {
            Assert.True(PlayListManager.SavePlayList(new ConnectionPlayList("Morning", new ConnectionPlayListItem[0])));
            Assert.True(PlayListManager.SavePlayList(new ConnectionPlayList("Evening", new ConnectionPlayListItem[0])));
            // The last-opened-tabs list is saved like any other, but GetPlayListNames leaves it
            // out.
            Assert.True(PlayListManager.SavePlayList(new ConnectionPlayList(PlayListManager.LastOpenedTabPlayListName, new ConnectionPlayListItem[0])));
            Assert.Equal(new[] { "Evening", "Morning" }, PlayListManager.GetPlayListNames().OrderBy(n => n).ToArray());

            // Renaming onto an existing name asks first; answer 2 declines and keeps both lists,
            // answer 1 replaces Evening with Morning's list.
            Answer("2\n");
            Assert.False(PlayListManager.RenamePlayList("Morning", "Evening"));
            Assert.Contains("A play list of this name exists already.", output.ToString());
            Answer("1\n");
            Assert.True(PlayListManager.RenamePlayList("Morning", "Evening"));
            Assert.Equal(new[] { "Evening" }, PlayListManager.GetPlayListNames());

            PlayListManager.DeletePlayList("Evening");
            Assert.Empty(PlayListManager.GetPlayListNames());
        }

        [Fact]
        public void ExecuteOpensOnlyWhatItMay()
        {
            dataSource.Context.IsAdministrator = true;
            var open = new Connection { Name = "first", Group = "A;B" };
            var alreadyOpen = new Connection { Name = "second" };
            var self = new Connection { Name = "self", ConnectionType = ConnectionType.PlayList };
            Save(open, alreadyOpen, self);
            ConnectionManager.OpenConnection(alreadyOpen, new OpenConnectionParameter(OpenConnectionMode.External));
            // The list holds itself through the self entry, an entry to open embedded, an entry
            // already open externally, and an item whose data source and entry do not exist.
            var playList = new ConnectionPlayList("Nested", [Item(self), Item(open, OpenConnectionMode.Embedded), Item(alreadyOpen), new ConnectionPlayListItem(Guid.NewGuid(), Guid.NewGuid(), OpenConnectionMode.Default, null, 0)]);
            self.PlayList.ConnectionPlayList = playList;
            Save(self);

            // Running it is expected to open the first entry embedded and select it, open the
            // already-open entry no second time, and pass over the self-reference and the unknown
            // item.
            PlayListManager.ExecutePlayList(playList, OpenConnectionMode.Default);

            Assert.Equal(OpenConnectionMode.Embedded, OpenedConnectionManager.OpenedConnections.Single(o => o.ConnectionID == open.ID).OpenConnectionMode);
            Assert.Single(OpenedConnectionManager.OpenedConnections, o => o.ConnectionID == alreadyOpen.ID);
            Assert.Equal(open.ID, Assert.Single(UIService.FrmMain.SelectedConnections).ID);
            Assert.Contains("Launching: first", output.ToString());

            // Eleven entries bring a confirmation; answer 2 declines it, and none of them opens.
            var large = Enumerable.Range(0, 11).Select(i => Save(new Connection { Name = "many" + i })[0]).ToArray();
            Answer("2\n");
            PlayListManager.ExecutePlayList(new ConnectionPlayList("Large", large.Select(c => Item(c)).ToArray()), OpenConnectionMode.Default);
            Assert.DoesNotContain(OpenedConnectionManager.OpenedConnections, o => large.Any(c => c.ID == o.ConnectionID));
            Array.ForEach(new[] { open, alreadyOpen }, ConnectionManager.CloseConnection);
        }

        [Fact]
        public void AnUnnamedListInsideAnotherOpensButNotItself()
        {
            dataSource.Context.IsAdministrator = true;
            var leaf = new Connection { Name = "leaf" };
            var inner = new Connection { Name = "inner", ConnectionType = ConnectionType.PlayList };
            Save(leaf, inner);
            // The unnamed inner list contains its own entry next to the leaf.
            inner.PlayList.ConnectionPlayList = new ConnectionPlayList(string.Empty, [Item(leaf), Item(inner)]);
            Save(inner);

            // Running a list that holds only the inner entry opens the leaf, and the inner list's
            // reference to itself does not open it again.
            PlayListManager.ExecutePlayList(new ConnectionPlayList(string.Empty, [Item(inner)]), OpenConnectionMode.Default);

            Assert.True(OpenedConnectionManager.IsOpened(leaf));
            ConnectionManager.CloseConnection(leaf);
        }

        [Fact]
        public void TheLastOpenedSessionsReopenAtStartInTheirModes()
        {
            dataSource.Context.IsAdministrator = true;
            var tab = new Connection { Name = "tab" };
            var window = new Connection { Name = "window" };
            Save(tab, window);
            PlayListManager.ExecutePlayList(new ConnectionPlayList("Tabs", [Item(tab, OpenConnectionMode.Embedded)]), OpenConnectionMode.Default);
            // SaveOpenedConnections stores the open sessions with their modes under the
            // last-opened-tabs name, which is then read back before the startup reopen.
            PlayListManager.SaveOpenedConnections();
            ConnectionManager.CloseConnection(tab);
            var saved = PlayListManager.GetPlayList(PlayListManager.LastOpenedTabPlayListName);
            Assert.Contains(saved.List, i => i.ConnectionID == tab.ID && i.OpenConnectionMode == OpenConnectionMode.Embedded);

            // Only what was saved reopens at start: the tab comes back embedded, and the window
            // that was never opened stays closed.
            PlayListManager.OpenPlayListOnStartup();

            Assert.Equal(OpenConnectionMode.Embedded, OpenedConnectionManager.OpenedConnections.Single(o => o.ConnectionID == tab.ID).OpenConnectionMode);
            Assert.False(OpenedConnectionManager.IsOpened(window));
            ConnectionManager.CloseConnection(tab);

            // With the tab listed twice, the test only checks that the first session found for it
            // is embedded.
            PlayListManager.SavePlayList(new ConnectionPlayList(PlayListManager.LastOpenedTabPlayListName, [Item(tab, OpenConnectionMode.Embedded), Item(tab, OpenConnectionMode.Embedded)]));
            PlayListManager.OpenPlayListOnStartup();
            Assert.Equal(OpenConnectionMode.Embedded, OpenedConnectionManager.OpenedConnections.First(o => o.ConnectionID == tab.ID).OpenConnectionMode);
            ConnectionManager.CloseConnection(tab);
        }

        [Fact]
        public void SpotlightIndexesEntriesAndOpensAResult()
        {
            dataSource.Context.IsAdministrator = true;
            var web = new Connection { Name = "intranet", ConnectionType = ConnectionType.WebBrowser, Group = "Web" };
            var ssh = new Connection { Name = "shell", ConnectionType = ConnectionType.Ssh };
            var credential = new Connection { Name = "admin", ConnectionType = ConnectionType.Credential, Password = "pw" };
            Save(web, ssh, credential);

            // Only the web and credential entries are expected in the index, not the SSH entry;
            // the index is polled for up to five seconds because it fills asynchronously.
            SpotlightManager.LoadItemInSpotlight();
            var index = CSSearchableIndex.DefaultSearchableIndex;
            for (var i = 0; i < 50 && index.Items.Length < 2; i++) Thread.Sleep(100);
            Assert.Equal(new[] { credential.ID.ToString(), web.ID.ToString() }.OrderBy(s => s), index.Items.Select(i => i.UniqueIdentifier).OrderBy(s => s));
            // The description joins group and name with a backslash.
            Assert.Equal(@"Web\intranet", index.Items.Single(i => i.AttributeSet.Title == "intranet").AttributeSet.ContentDescription);

            // Locking clears the index, and unlocking puts both items back.
            SpotlightManager.LockApplication();
            Assert.Empty(index.Items);
            SpotlightManager.UnlockApplication();
            Assert.Equal(2, index.Items.Length);

            // Builds the activity Spotlight hands over for a result, carrying the entry's ID under
            // the searchable-item identifier key.
            NSUserActivity Result(Connection c) => new NSUserActivity("com.apple.corespotlightitem") { UserInfo = NSDictionary.FromObjectAndKey(new NSString(c.ID.ToString()), new NSString("kCSSearchableItemActivityIdentifier")) };
            Assert.True(new global::RemoteDesktopManager.AppDelegate().ContinueUserActivity(NSApplication.SharedApplication, Result(web), null));
            Assert.True(OpenedConnectionManager.IsOpened(web));
            // A credential result writes its password to the console rather than opening a
            // session.
            SpotlightManager.ContinueUserActivity(Result(credential));
            Assert.Contains("Password of admin: pw", output.ToString());
            // An ID for an entry that was never saved must not make ContinueUserActivity throw.
            SpotlightManager.ContinueUserActivity(Result(new Connection { Name = "deleted" }));
            ConnectionManager.CloseConnection(web);
        }
    }
}
