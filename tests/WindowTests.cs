/*
 * Tests the three windows: E opens the board window for the board in view, F7 toggles your roles
 * and F9 opens the mod window. Opening a window frees the cursor and stops the player. Closing it,
 * by key, by Escape, by the board going away, by leaving, or by the game changing the player
 * state, gives back the locked cursor. Keys are ignored while the player isn't free.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

namespace BoardRoles.Tests
{
    // The E, F7 and F9 windows. Hal hosts; Ann is client 1.
    public class WindowTests : PluginTest
    {
        [Fact]
        public void BoardWindow_SetsTheOwnerByClick_AndNotesAnAbsentOwner()
        {
            // The board window opens only after looking at the board, and clicking a player's name
            // makes that player the board's owner.
            string show = Run("host Inn Hal Ann", "board 0 1 5", "look 1", "key E", "show");
            Assert.Contains("window: Order board\n", show);
            Run("click Ann");
            Assert.Equal("Ann", P.State.BoardOwner("0,1,5"));

            // An owner who isn't in the game is named in the board window's label.
            show = Run("recv 1 BoardRoles/SetBoard 0,1,5|Zed", "show");
            Assert.Contains("label: Currently assigned to Zed, who isn't in the game.", show);
        }

        [Fact]
        public void BoardWindow_OpensOnlyWithinInteractDistanceAndAngle()
        {
            // The board stands at (0, 1, 5) and the camera faces +z; only the camera position
            // changes between tries.
            Run("host Inn Hal", "board 0 1 5");
            Transform cam = Camera.main.transform;
            cam.forward = new Vector3(0f, 0f, 1f);
            // The offset (0, 0, 4.1) has length 4.1, which is too far.
            cam.position = new Vector3(0f, 1f, 0.9f);   // 4.1 away
            Assert.DoesNotContain("window:", Run("key E", "show"));
            // The offset (1, 0, 3.5) has length √13.25 ≈ 3.6, which is close enough, but
            // atan(1/3.5) ≈ 15.9° is too wide.
            cam.position = new Vector3(-1f, 1f, 1.5f);   // 3.6 away, 15.9 degrees off
            Assert.DoesNotContain("window:", Run("key E", "show"));
            // The offset (0.9, 0, 3.5) gives atan(0.9/3.5) ≈ 14.4°, so the limit lies between
            // 14.4° and 15.9°.
            cam.position = new Vector3(-0.9f, 1f, 1.5f);   // 14.4 degrees off
            Assert.Contains("window: Order board", Run("key E", "show"));
        }

        [Fact]
        public void RolesWindow_TogglesYourRoles_AndGivesMovementAndCursorBackOnEscape()
        {
            string show = Run("host Inn Hal Ann", "key F7", "show");
            Assert.Contains("window: Kitchen roles\n", show);
            Assert.Contains("cursor: None, shown; player: StoppedMovement", show);

            // Each click toggles one role flag, so the two clicks combine as FryCook | Bartender.
            show = Run("click Fry cook", "click Bartender", "show");
            Assert.Equal(Role.FryCook | Role.Bartender, P.State.RolesOf("Hal"));
            Assert.Contains("label: Hal: Fry cook, Bartender", show);

            // Escape closes the window and restores the locked, hidden cursor and the Inventory
            // state.
            show = Run("key Escape", "show");
            Assert.DoesNotContain("window:", show);
            Assert.Contains("cursor: Locked, hidden; player: Inventory", show);
            Assert.Contains("window: Kitchen roles", Run("key F7", "show"));
            Assert.DoesNotContain("window:", Run("key F7", "show"));
        }

        [Fact]
        public void RolesWindow_ClosesWhenItsBoardIsGone_TheTavernIsLeft_OrTheGameTakesMovement()
        {
            // The board is removed while its window is open; a short wait later the window has
            // closed and control is restored.
            Run("host Inn Hal", "board 0 1 5", "look 1", "key E", "unboard 1");
            Assert.Contains("cursor: Locked, hidden; player: Inventory", Run("wait 0.1", "show"));

            // The game switching the player to Talking closes the F7 window, and the plugin leaves
            // that state in place rather than restoring Inventory.
            Run("key F7", "player Talking");
            Assert.Contains("cursor: Locked, hidden; player: Talking", Run("show"));

            Run("player Inventory", "key F7", "leave");
            Assert.DoesNotContain("window:", Run("show"));
        }

        [Fact]
        public void Keys_DoNothingWhileThePlayerIsNotFree()
        {
            // In the Cooking state neither E nor F7 opens anything, even with the board in view.
            Run("host Inn Hal", "board 0 1 5", "look 1", "player Cooking");
            Assert.DoesNotContain("window:", Run("key E", "show"));
            Assert.DoesNotContain("window:", Run("key F7", "show"));
        }

        [Fact]
        public void ModWindow_MovesEachBoardsOwnerToTheNextPresentPlayer_ThenBackToEveryone()
        {
            string show = Run("host Inn Hal Ann", "key F9", "show");
            Assert.Contains("window: Board Roles\n", show);
            Assert.Contains("label: No boards spawned yet.", show);

            // A board's key reads the same under a locale that writes decimals with a comma.
            Run("board 0.5 1 5");
            CultureInfo was = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // Clicking a board's current owner, shown as Everyone here, moves ownership to the
            // next present player: Everyone → Hal → Ann → nobody.
            try { Run("click Everyone"); }
            finally { CultureInfo.CurrentCulture = was; }
            Assert.Equal("Hal", P.State.BoardOwner("0.5,1,5"));
            Run("click Hal");
            Assert.Equal("Ann", P.State.BoardOwner("0.5,1,5"));
            Run("click Ann");
            Assert.Null(P.State.BoardOwner("0.5,1,5"));
            // A second F9 closes the mod window.
            Assert.DoesNotContain("window:", Run("key F9", "show"));
        }
    }
}
