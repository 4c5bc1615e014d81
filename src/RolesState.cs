using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace BoardRoles
{
    // Board assignments and roles, saved per tavern so each one keeps its own setup.

    // Roles are stored as their number so there is no worry about enum names.
    public class Assignments
    {
        // board key (see Boards.KeyOf) -> player name, or absent/null for all orders
        public Dictionary<string, string> Boards = new Dictionary<string, string>();
        // player name -> Role mask
        public Dictionary<string, int> Roles = new Dictionary<string, int>();
    }

    public class RolesState
    {
        readonly string _path;
        /// <summary>
        /// Other code can compare this number with one it stored earlier to see that something
        /// changed; the number only ever goes up.
        /// </summary>
        public int Version;                       // bumped on every change
        public Assignments Current = new Assignments();

        // tavern -> Assignments, persisted to the config folder
        Dictionary<string, Assignments> _saved = new Dictionary<string, Assignments>();

        public RolesState(string path)
        {
            _path = path;
            try
            {
                // A file that reads as JSON null keeps the empty dictionary; an unreadable file is
                // logged and the empty dictionary kept too.
                if (File.Exists(path))
                    _saved = JsonConvert.DeserializeObject<Dictionary<string, Assignments>>(File.ReadAllText(path))
                             ?? _saved;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Could not read saved roles: " + e.Message); }
        }

        public Role RolesOf(string player)
            => player != null && Current.Roles.TryGetValue(player, out var m) ? (Role)m : Role.None;

        public string BoardOwner(string key)
            => key != null && Current.Boards.TryGetValue(key, out var p) ? p : null;

        // ---- changes

        public void SetRoles(string player, Role mask)
        {
            // An empty name is ignored, so roles are never stored under an empty key.
            if (string.IsNullOrEmpty(player)) return;
            Current.Roles[player] = (int)mask;
            Version++;
        }

        public void SetBoard(string key, string player)
        {
            if (string.IsNullOrEmpty(key)) return;
            // An empty or null player removes the entry rather than storing it, which means the
            // board shows all orders.
            if (string.IsNullOrEmpty(player)) Current.Boards.Remove(key);
            else Current.Boards[key] = player;
            Version++;
        }

        public void Replace(Assignments a)
        {
            Current = a ?? new Assignments();
            Version++;
        }

        public void LoadFor(string tavern)
        {
            // A null tavern is treated as the empty string, the same key SaveFor uses, so the two
            // always line up.
            Current = _saved.TryGetValue(tavern ?? string.Empty, out var a) ? a : new Assignments();
            Version++;
        }

        public void SaveFor(string tavern)
        {
            // This stores the Current object itself, not a copy, so later changes go into the
            // saved entry before the next save.
            _saved[tavern ?? string.Empty] = Current;
            try
            {
                // The file is written to a temporary copy first and then moved into place, so a
                // failed write leaves the old file as it was.
                var tmp = _path + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(_saved, Formatting.Indented));
                if (File.Exists(_path)) File.Delete(_path);
                File.Move(tmp, _path);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Could not save roles: " + e.Message); }
        }
    }
}
