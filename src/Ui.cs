/*
 * Draws an IMGUI window listing each present player's roles and one button per spawned board. Each
 * click cycles that board's owner through the present players and back to Everyone, then sends the
 * choice through Net, which applies it locally or forwards it to the host.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BoardRoles
{
    internal sealed class ModWindow
    {
        private readonly Plugin _p;
        private Rect _rect = new Rect(160, 100, 360, 330);
        private Vector2 _scroll;

        public bool Open;

        public ModWindow(Plugin p) { _p = p; }

        public void Draw()
        {
            if (!Open) return;
            // 38411 is a fixed IMGUI window id; the returned rect keeps the window where it was
            // dragged.
            _rect = GUILayout.Window(38411, _rect, Window, "Board Roles");
        }

        private void Window(int id)
        {
            GUILayout.Label("Role holders at this tavern");
            _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.ExpandWidth(true), GUILayout.MinHeight(60), GUILayout.MaxHeight(160));
            List<string> present = Net.PresentPlayers();
            foreach (string name in present)
            {
                Role r = _p.State.RolesOf(name);
                GUILayout.Label(name + "   " + Roles.List(r));
            }
            GUILayout.EndScrollView();

            GUILayout.Label(_p.Net.IsHost ? "Other computers will see this once they have opened the mod." : (_p.Net.LocalOnly ? "Not connected to the host, so this is how you would set what the host assigns." : "Changes here are sent to the host."));
            if (!_p.Net.IsHost && !_p.Net.LocalOnly) GUILayout.Label("Only the host can set boards. Everyone else's desks stay as they were.");

            GUILayout.Space(6);
            foreach (OrderStickersDesk d in _p.Boards.Desks)
            {
                string key = Boards.KeyOf(d);
                string owner = _p.State.BoardOwner(key);
                GUILayout.BeginHorizontal();
                GUILayout.Label("Board at " + key.Replace(",", ", "), GUILayout.Width(180));
                if (GUILayout.Button(owner ?? "Everyone", GUILayout.Width(130)))
                    _p.Net.RequestSetBoard(key, owner == null ? (present.Count > 0 ? present[0] : null) : Next(present, owner));
                GUILayout.EndHorizontal();
            }
            if (!_p.Boards.Desks.Any()) GUILayout.Label("No boards spawned yet.");

            if (GUILayout.Button("Close", GUILayout.Width(70))) Open = false;
            // Only the top 20 pixels act as the drag handle.
            GUI.DragWindow(new Rect(0, 0, 10000, 20));
        }

        private static string Next(List<string> list, string cur)
        {
            // An owner missing from the list gives -1, so the first player is chosen.
            int i = list.IndexOf(cur);
            return i + 1 < list.Count ? list[i + 1] : null;
        }
    }
}
