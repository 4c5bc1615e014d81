/*
 * Runs one IMGUI window for two jobs: picking whose orders a board shows, and picking your own
 * roles. Open records the cursor state and stops movement if the player was free. LateUpdate keeps
 * the cursor shown each frame and closes the window when the tavern, the board or the movement
 * stop goes away. It also gives movement back one frame after Close. Draw builds its styles once
 * and hands the contents to Window, which sends every change as a request through the plugin's Net
 * object instead of writing to state directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BoardRoles
{
    // Two jobs, one window:
    //   - over a board: pick whose orders that board shows;
    //   - anywhere: pick your own roles.
    //
    // While open, the window frees the cursor and, if the player was free, stops movement
    // through the game's PlayerInventory state.

    internal class RolesUI
    {
        static class Ids
        {
            /// <summary>
            /// A fixed id for GUILayout.Window, which tells windows apart by id from frame to
            /// frame.
            /// </summary>
            public const int Window = 723501;
        }

        readonly Plugin _p;
        OrderStickersDesk _desk;
        bool _open;
        CursorLockMode _prevLock;
        bool _prevVisible;
        /// <summary>
        /// A height of 10 is only a minimum; GUILayout.Window grows the rect to fit its contents.
        /// </summary>
        Rect _win = new Rect(0, 0, 420, 10);
        GUIStyle _h, _small, _warn, _sel;

        public bool IsOpen => _open;

        internal static bool PlayerIsFree()
        {
            var pi = PlayerInventory.Instance;
            // A missing inventory counts as free.
            return pi == null || pi.state == PlayerInventory.State.Inventory;
        }

        public RolesUI(Plugin p) { _p = p; }

        public void OpenForBoard(OrderStickersDesk d) { _desk = d; Open(); }
        public void OpenRoles() { _desk = null; Open(); }

        // True while this mod's window is the thing blocking movement, so closing can give
        // the character back.
        bool _blocking;

        void Open()
        {
            _open = true;
            // Records that the window was opened for a board, so LateUpdate can tell a vanished
            // board apart from the roles-only window.
            _wasBoard = _desk != null;
            _prevLock = Cursor.lockState;
            _prevVisible = Cursor.visible;
            // Centres a 420-wide window: on a 1920x1080 screen its corner lands at (750, 340).
            _win = new Rect(Screen.width / 2f - 210, Screen.height / 2f - 200, 420, 10);
            // Drops any restore still pending from an earlier close, so it cannot hand movement
            // back while the window is open again.
            _restorePending = false;

            // Stop movement only if the player is currently free.
            _blocking = false;
            var pi = PlayerInventory.Instance;
            if (pi != null && pi.state == PlayerInventory.State.Inventory)
            {
                // _blocking marks this window as the one holding movement, which Close and
                // LateUpdate check.
                pi.SetState(PlayerInventory.State.StoppedMovement);
                _blocking = true;
            }
        }

        bool _restorePending;

        public void Close()
        {
            _open = false;
            _desk = null;
            // Puts back the cursor state captured in Open.
            Cursor.lockState = _prevLock;
            Cursor.visible = _prevVisible;
            // Movement is given back in LateUpdate.
            if (_blocking) _restorePending = true;
            _blocking = false;
        }

        // Runs after the game's own Update, so put movement back the frame the window closed
        // and everything else has settled.
        public void LateUpdate()
        {
            if (_restorePending)
            {
                _restorePending = false;
                var pi = PlayerInventory.Instance;
                // Only if still ours; the game may already have resumed movement.
                if (pi != null && pi.state == PlayerInventory.State.StoppedMovement)
                    pi.SetState(PlayerInventory.State.Inventory);
            }

            if (!_open) return;
            // A board window whose desk now compares equal to null has lost its board.
            if (Game.Instance == null || (_desk == null && _wasBoard))
            {
                // Left the tavern, or the board is gone.
                Close();
                return;
            }
            if (_blocking && (PlayerInventory.Instance == null || PlayerInventory.Instance.state != PlayerInventory.State.StoppedMovement))
            {
                // The game freed movement on its own and owns the cursor from now on.
                _blocking = false;
                Close();
                return;
            }
            // Set every frame rather than only in Open, so any relock in between is undone while
            // the window is up.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        bool _wasBoard;

        public void Draw()
        {
            if (!_open) return;

            if (_h == null)
            {
                _h = new GUIStyle(GUI.skin.label) { fontSize = 15, fontStyle = FontStyle.Bold };
                _small = new GUIStyle(GUI.skin.label) { fontSize = 12, wordWrap = true };
                _warn = new GUIStyle(_small); _warn.normal.textColor = new Color(1f, 0.5f, 0.42f);
                _sel = new GUIStyle(GUI.skin.button) { fontStyle = FontStyle.Bold };
                _sel.normal.textColor = new Color(1f, 0.85f, 0.4f);
            }
            // Refreshed each draw, so LateUpdate compares against the desk state from the last
            // frame drawn.
            _wasBoard = _desk != null;

            _win = GUILayout.Window(Ids.Window, _win, Window,
                _desk != null ? "Order board" : "Kitchen roles");
        }

        void Window(int id)
        {
            // The same player list feeds both the owner buttons and the summary under Everyone.
            var people = Net.PresentPlayers();
            var me = Net.LocalName();

            if (_desk != null)
            {
                var key = Boards.KeyOf(_desk);
                var owner = _p.State.BoardOwner(key);
                GUILayout.Label("Whose board is this?", _h);
                GUILayout.Label("The board shows that player's orders, plus anything nobody has a role for.", _small);

                // A null owner means the board shows everything, so this button is highlighted
                // then.
                if (GUILayout.Button("Everyone (show all orders)", owner == null ? _sel : GUI.skin.button))
                    _p.Net.RequestSetBoard(key, null);

                foreach (var name in people)
                {
                    bool sel = name == owner;
                    var rolesOf = Roles.List(_p.State.RolesOf(name));
                    if (GUILayout.Button(name + "   (" + rolesOf + ")", sel ? _sel : GUI.skin.button))
                        _p.Net.RequestSetBoard(key, name);
                }
                // An owner who is not among the present players still holds the board.
                if (owner != null && !people.Contains(owner))
                    GUILayout.Label("Currently assigned to " + owner + ", who isn't in the game. It shows all orders until they're back.", _small);

                GUILayout.Space(10);
            }

            GUILayout.Label("Your roles" + (!string.IsNullOrEmpty(me) ? " (" + me + ")" : ""), _h);
            GUILayout.Label("Pick any number. Two people can share a role.", _small);
            // RolesOf returns None for a null name, so a missing local name shows every toggle
            // off.
            var mine = _p.State.RolesOf(me);
            foreach (var r in Roles.All)
            {
                bool on = (mine & r) != 0;
                bool now = GUILayout.Toggle(on, " " + Roles.Label(r) + "  (" + Roles.Hint(r) + ")");
                if (now != on)
                    _p.Net.RequestSetRoles(!now ? mine & ~r : mine | r);
            }

            GUILayout.Space(8);
            GUILayout.Label("Everyone", _h);
            foreach (var name in people)
                GUILayout.Label(name + ": " + Roles.List(_p.State.RolesOf(name)), _small);

            var nobody = _p.Boards.UnclaimedOnMenu;
            // A nonzero mask means some roles on the menu have no player, and the warning lists
            // them.
            if (nobody != Role.None)
                GUILayout.Label("Nobody is on: " + Roles.List(nobody) + ". Those orders go to every board.", _warn);

            if (_p.Net.LocalOnly)
                GUILayout.Label("The host doesn't have Board Roles, so these settings only apply on your screen.", _warn);

            GUILayout.Space(6);
            if (GUILayout.Button("Close (Esc)")) Close();
            // Only the top 22 pixels drag the window; the wide rect covers the whole title bar.
            GUI.DragWindow(new Rect(0, 0, 10000, 22));
        }
    }
}
