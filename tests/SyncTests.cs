/*
 * Tests the sync between host and clients and the saved file, which keeps one setup per tavern
 * name. The host answers a joiner's request and applies each client's change under the sender's
 * name, then saves it and sends it to all clients. A client retries its request and then works
 * locally until a state arrives, and clears the state when it leaves. RolesState is also tested
 * directly for reading the file back, for bad files, for empty names and for boards set to nobody.
 */
using System.IO;
using Xunit;

namespace BoardRoles.Tests
{
    // Host and client, and each tavern's setup in the saved file.
    public class SyncTests : PluginTest
    {
        /// <summary>
        /// The same path PluginTest hands to the fresh RolesState for each test.
        /// </summary>
        string SavedFile => Path.Combine(Dir, "BoardRoles_saved.json");

        [Fact]
        public void Host_AnswersAJoiner_AppliesClientChangesUnderTheSendersName_SavesAndSends()
        {
            // Client 2's request gets the current, empty state sent to it alone. Each accepted
            // change is then broadcast to clients 1 and 2 at once.
            string show = Run("host Inn Hal Ann Bob", "recv 2 BoardRoles/Req", "recv 1 BoardRoles/SetRoles 4",
                "recv 2 BoardRoles/SetBoard 0,1,5|Ann", "recv 2 BoardRoles/SetBoard 3,1,5", "show");
            Assert.Contains("sent BoardRoles/State to 2: {\"Boards\":{},\"Roles\":{}}\n"
                + "sent BoardRoles/State to 1,2: {\"Boards\":{},\"Roles\":{\"Ann\":4}}\n"
                + "sent BoardRoles/State to 1,2: {\"Boards\":{\"0,1,5\":\"Ann\"},\"Roles\":{\"Ann\":4}}\n", show);
            Assert.DoesNotContain("3,1,5", show);   // a SetBoard without '|' is ignored
            Assert.DoesNotContain("cannot do that", show);
            // The saved file has a space after the colon, unlike the compact JSON that is sent, so
            // this checks the file rather than the message.
            Assert.Contains("\"Ann\": 4", File.ReadAllText(SavedFile));
        }

        [Fact]
        public void Host_LoadsTheTavernsSetupAgainWhenItsNameChangesBeforeAnEdit()
        {
            // Ann becomes Baker (4) under the name Other. After leaving and hosting Inn, she has
            // no roles, because Inn has its own setup.
            Run("host Other Hal Ann", "recv 1 BoardRoles/SetRoles 4", "leave", "host Inn Hal Ann", "wait 1");
            Assert.Equal(Role.None, P.State.RolesOf("Ann"));
            // The tavern is renamed directly on the game's status object. After a wait, the setup
            // saved for Other is loaded again.
            GameStatus.Instance.tavernName = "Other";
            Run("wait 2");
            Assert.Equal(Role.Baker, P.State.RolesOf("Ann"));
        }

        [Fact]
        public void Client_AsksTheHostThreeTimes_ThenWorksLocally_TakesTheHostsState_AndClearsOnLeave()
        {
            // After 12.5 seconds with no answer, exactly three requests have gone to host 0,
            // followed by a warning, and the client has switched to local-only.
            string show = Run("join Inn Hal Ann", "wait 12.5", "show");
            Assert.Equal(3, show.Split("sent BoardRoles/Req to 0").Length - 1);
            Assert.Contains("[Warning:Board Roles] Host didn't answer.", show);
            Assert.True(P.Net.LocalOnly);

            // A state from the host ends local-only mode and replaces the local roles; Ann's 2
            // reads as SoupCook.
            Run("recv 0 BoardRoles/State {\"Boards\":{},\"Roles\":{\"Ann\":2}}");
            Assert.False(P.Net.LocalOnly);
            Assert.Equal(Role.SoupCook, P.State.RolesOf("Ann"));
            // Malformed JSON logs a warning and keeps the state that was already applied.
            Assert.Contains("[Warning:Board Roles] Bad state from host", Run("recv 0 BoardRoles/State {oops"));
            Assert.Equal(Role.SoupCook, P.State.RolesOf("Ann"));

            Run("leave");
            Assert.Equal(Role.None, P.State.RolesOf("Ann"));
        }

        [Fact]
        public void Saved_EachTavernsSetupIsReadBackFromTheFile()
        {
            Run("host Inn Hal Ann", "recv 1 BoardRoles/SetRoles 8", "recv 1 BoardRoles/SetBoard 0,1,5|Ann");
            // Saving leaves no temporary file behind.
            Assert.False(File.Exists(SavedFile + ".tmp"));

            // A second RolesState reads the same file and shows that Inn's roles and board owners
            // are kept apart from those of Other.
            var read = new RolesState(SavedFile);
            read.LoadFor("Inn");
            Assert.Equal(Role.Bartender, read.RolesOf("Ann"));
            Assert.Equal("Ann", read.BoardOwner("0,1,5"));
            read.LoadFor("Other");
            Assert.Equal(Role.None, read.RolesOf("Ann"));
        }

        [Fact]
        public void Saved_AFileOfJsonNullOrUnreadableStartsEmpty()
        {
            // A file holding JSON null gives an empty setup with no warning, while unparseable
            // text gives a warning.
            File.WriteAllText(SavedFile, "null");
            var s = new RolesState(SavedFile);
            s.LoadFor("Inn");
            Assert.Empty(s.Current.Roles);
            // Run with no commands returns only what was printed since the last call, here
            // nothing.
            Assert.Equal("", Run());
            File.WriteAllText(SavedFile, "{not json");
            new RolesState(SavedFile).LoadFor("Inn");
            Assert.Contains("[Warning:Board Roles] Could not read saved roles", Run());
        }

        [Fact]
        public void State_IgnoresAnEmptyName_AndRemovesABoardSetToNobody()
        {
            // An empty player name is ignored, and setting a board's owner to null removes its
            // entry instead of storing null.
            var s = new RolesState(SavedFile);
            s.SetRoles("", Role.Baker);
            Assert.Empty(s.Current.Roles);
            s.SetBoard("0,1,5", "Ann");
            s.SetBoard("0,1,5", null);
            Assert.Empty(s.Current.Boards);
        }
    }
}
