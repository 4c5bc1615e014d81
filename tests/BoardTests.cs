/*
 * Tests that order boards are tracked and get a name plate when spawned, and lose both on despawn.
 * They also check that each order goes to the board whose owner holds its role, or to every board
 * when no present owner claims it. They cover the tint on unclaimed orders, which follows the
 * TintUnclaimed setting, and the plate text for an owned board, an absent owner and no owner.
 */
using System.Linq;
using Xunit;

namespace BoardRoles.Tests
{
    // Boards, the orders on them, their tint and their name plates. Hal hosts; Ann and Bob are clients 1 and 2.
    public class BoardTests : PluginTest
    {
        [Fact]
        public void Boards_TrackedOnSpawnAndDespawn()
        {
            Run("host Inn Hal Ann", "board 0 1 5", "wait 1");
            OrderStickersDesk d = Host.Boards[0];
            // The plate is found by child name, so renaming the child object breaks both plate
            // checks.
            var plate = d.transform.Find("BoardRolesNameplate");
            Assert.Contains(d, P.Boards.Desks);
            // Unity's overloaded == reports a destroyed object as null, so these checks use != and
            // == rather than Assert.NotNull and Assert.Null.
            Assert.True(plate != null);

            // Despawn is called directly on the board, without a host command.
            d.OnNetworkDespawn();
            Assert.DoesNotContain(d, P.Boards.Desks);
            Assert.True(plate == null);
        }

        [Fact]
        public void Orders_ShowOnTheOwnersBoardOrEveryBoard_AndRebuildWhenRolesChange()
        {
            // Ann holds role 1 and Bob role 2, the Fry cook and Soup cook values seen elsewhere.
            // Boards 1 and 2 belong to them, board 3 to Zed, who isn't in the game, and board 4 to
            // nobody.
            Run("host Inn Hal Ann Bob", "menu Fry Soup Pie", "board 0 1 5", "board 3 1 5", "board 6 1 5", "board 9 1 5",
                "recv 1 BoardRoles/SetRoles 1", "recv 2 BoardRoles/SetRoles 2",
                "recv 1 BoardRoles/SetBoard 0,1,5|Ann", "recv 1 BoardRoles/SetBoard 3,1,5|Bob",
                "recv 1 BoardRoles/SetBoard 6,1,5|Zed", "wait 1", "order Fry", "order Soup", "order Pie", "order Salad");
            string show = Run("show");
            // Pie's role nobody holds and Salad maps to no role, so both go to every board.
            Assert.Contains("board 1 at (0, 1, 5): Fry, Pie [tinted], Salad\n", show);
            Assert.Contains("board 2 at (3, 1, 5): Soup, Pie [tinted], Salad\n", show);
            // An absent owner's board, and a board with no owner, show all.
            Assert.Contains("board 3 at (6, 1, 5): Fry, Soup, Pie [tinted], Salad\n", show);
            Assert.Contains("board 4 at (9, 1, 5): Fry, Soup, Pie [tinted], Salad\n", show);

            // Giving Bob role 3 (Fry cook and Soup cook) adds Fry to his board, so the boards
            // rebuild on a role change.
            show = Run("recv 2 BoardRoles/SetRoles 3", "wait 1", "show");
            Assert.Contains("board 2 at (3, 1, 5): Fry, Soup, Pie [tinted], Salad\n", show);
        }

        [Fact]
        public void Tint_MarksUnclaimedOrdersOnlyWhileTintUnclaimedIsOn()
        {
            // Ann holds only role 1, so Soup is unclaimed and is tinted while the setting is on;
            // Fry is not.
            Run("host Inn Hal Ann", "board 0 1 5", "recv 1 BoardRoles/SetRoles 1", "wait 1", "order Soup", "order Fry");
            P.TintUnclaimed.Value = false;
            Run("order Soup");
            // A tinted sticker is detected by a green channel below 1. Only the first Soup, added
            // before the setting was turned off, is marked.
            Assert.Equal(new[] { "Soup*", "Fry", "Soup" },
                Host.Boards[0].Stickers.Select(s => s.Text + (s.Color.g < 1f ? "*" : "")));
        }

        [Fact]
        public void Plate_NamesOwnerAndRoles_AbsentOwner_Everyone_AndWhatNobodyIsOn()
        {
            // Ann's role 3 covers Fry and Soup; Drink on the menu falls to the Bartender, whom
            // nobody is, so the plate lists that role.
            string show = Run("host Inn Hal Ann", "menu Fry Soup Drink", "board 0 1 5", "board 3 1 5", "board 6 1 5",
                "recv 1 BoardRoles/SetRoles 3", "recv 1 BoardRoles/SetBoard 0,1,5|Ann",
                "recv 1 BoardRoles/SetBoard 3,1,5|Zed", "wait 1", "show");
            Assert.Contains("board 1 at (0, 1, 5): no orders\n  plate: <b>Ann</b> / <size=70%>Fry cook, Soup cook</size>"
                + " / <color=#FF6A50><size=70%>Nobody is on: Bartender</size></color>\n", show);
            // Zed isn't in the game, so his board notes that it shows all orders.
            Assert.Contains("plate: <b>Zed</b> <size=70%>(not here, showing all)</size> / <size=70%>no roles</size> /", show);
            Assert.Contains("board 3 at (6, 1, 5): no orders\n  plate: <size=75%>Everyone</size> /", show);
        }
    }
}
