/*
 * Shares role and board assignments across a Netcode session with named messages, with the host as
 * the only writer. The host loads state by tavern name, saves and broadcasts after each change,
 * and answers a joiner's request with the full state. Clients clear their state, request it from
 * the host, and send their changes for the host to apply. If three requests go unanswered, the
 * client switches to LocalOnly and applies changes to its own state. Tick, called every frame by
 * the plugin, opens a session when networking and game singletons are ready and ends it when they
 * go away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace BoardRoles
{
    internal class Net
    {
        private const string MsgReq = "BoardRoles/Req";
        private const string MsgRoles = "BoardRoles/SetRoles";
        private const string MsgBoard = "BoardRoles/SetBoard";
        private const string MsgState = "BoardRoles/State";

        private readonly Plugin _p;
        /// <summary>
        /// The NetworkManager the handlers were registered on; a different singleton starts a new
        /// session.
        /// </summary>
        private NetworkManager _registeredOn;
        private bool _inSession;
        private float _reqSentAt;
        private bool _gotHostState;
        public bool LocalOnly { get; private set; }
        private string _tavern;
        private bool _hostChanged;
        private float _nextNameCheck;
        private int _reqTries;
        private static NetworkManager NM { get { return NetworkManager.Singleton; } }

        public bool IsHost { get { return NM != null && NM.IsServer; } }

        /// <summary>
        /// All of these must exist before messages can be handled or state read.
        /// </summary>
        public bool Ready
        {
            get
            {
                return NM != null && NM.IsListening && NM.CustomMessagingManager != null
                    && GameStatus.Instance != null && PlayerManager.Instance != null;
            }
        }

        public Net(Plugin p) { _p = p; }

        public void Tick()
        {
            if (!Ready)
            {
                if (_inSession) EndSession();
                return;
            }
            // Also re-registers when the NetworkManager singleton is replaced.
            if (!_inSession || _registeredOn != NM) StartSession();

            // With _reqSentAt at 0, the first request goes out once unscaled time passes 3 s, then
            // one every 3 s. After three unanswered requests, the next check sets LocalOnly
            // instead of sending.
            if (!IsHost && !_gotHostState && !LocalOnly && Time.unscaledTime - _reqSentAt > 3f)
            {
                if (_reqTries < 3) SendReq();
                else
                {
                    LocalOnly = true;
                    Plugin.Log.LogWarning("Host didn't answer. The host probably doesn't have Board Roles, so assignments stay on this computer only.");
                }
            }

            // The host polls the tavern name every 2 s and reloads and broadcasts state when it
            // changes. Polling stops once the host has applied a change in this session.
            if (IsHost && !_hostChanged && Time.unscaledTime > _nextNameCheck)
            {
                _nextNameCheck = Time.unscaledTime + 2f;
                string name = TavernName();
                if (name != _tavern)
                {
                    _tavern = name;
                    _p.State.LoadFor(_tavern);
                    Broadcast();
                }
            }
        }

        private void StartSession()
        {
            _inSession = true;
            _registeredOn = NM;
            _gotHostState = false; LocalOnly = false; _reqSentAt = 0f; _reqTries = 0;
            _hostChanged = false;
            _nextNameCheck = 0f;
            CustomMessagingManager m = NM.CustomMessagingManager;
            // Handlers left under these names are cleared first, so registration starts from a
            // clean slate.
            foreach (string msg in new[] { MsgReq, MsgRoles, MsgBoard, MsgState })
                try { m.UnregisterNamedMessageHandler(msg); } catch { }
            m.RegisterNamedMessageHandler(MsgReq, OnReq);
            m.RegisterNamedMessageHandler(MsgRoles, OnSetRoles);
            m.RegisterNamedMessageHandler(MsgBoard, OnSetBoard);
            m.RegisterNamedMessageHandler(MsgState, OnState);

            if (IsHost)
            {
                _tavern = TavernName();
                _p.State.LoadFor(_tavern);
                // Not sent to anyone yet. Joiners ask for it, see OnReq.
            }
            else
            {
                // A client starts empty and waits for the host's State message.
                _p.State.Replace(new Assignments());
            }
        }

        private void EndSession()
        {
            _inSession = false;
            _registeredOn = null;
            // Leaving a session drops the in-memory assignments.
            _p.State.Replace(new Assignments());
        }

        public void RequestSetRoles(Role mask)
        {
            string who = LocalName();
            if (IsHost || LocalOnly) { ApplyRoles(who, mask); return; }
            // Client id 0 is the server in Netcode. Only the mask is sent; the host applies it to
            // the sender's name.
            Send(MsgRoles, ((int)mask).ToString(), 0ul);
        }

        public void RequestSetBoard(string key, string player)
        {
            if (IsHost || LocalOnly) { ApplyBoard(key, player); return; }
            // Payload is "key|player"; no player (Everyone) is sent as empty text after the bar.
            Send(MsgBoard, key + "|" + (player ?? string.Empty), 0ul);
        }

        private void ApplyRoles(string player, Role mask)
        {
            _p.State.SetRoles(player, mask);
            AfterHostChange();
        }

        private void ApplyBoard(string key, string player)
        {
            _p.State.SetBoard(key, player);
            AfterHostChange();
        }

        private void AfterHostChange()
        {
            // On a client in LocalOnly the change only touches local state; the host also saves it
            // under the current tavern name and pushes it to every client.
            if (IsHost)
            {
                _hostChanged = true;
                _p.State.SaveFor(_tavern);
                Broadcast();
            }
        }

        public void Broadcast()
        {
            if (!IsHost || !Ready) return;
            string json = JsonConvert.SerializeObject(_p.State.Current);
            // The host itself is left out of the targets.
            var targets = NM.ConnectedClientsIds.Where(id => id != NM.LocalClientId).ToList();
            if (targets.Count > 0) Send(MsgState, json, targets);
        }

        private void OnReq(ulong sender, FastBufferReader r)
        {
            if (!IsHost) return;
            // Straight to whoever asked, not the whole room
            Send(MsgState, JsonConvert.SerializeObject(_p.State.Current), sender);
        }

        private void OnSetRoles(ulong sender, FastBufferReader r)
        {
            if (!IsHost) return;
            int mask;
            // The player is taken from the sender's client id, so a client can set only its own
            // roles.
            if (int.TryParse(Read(r), out mask)) ApplyRoles(NameOf(sender), (Role)mask);
        }

        private void OnSetBoard(ulong sender, FastBufferReader r)
        {
            if (!IsHost) return;
            string s = Read(r);
            // The last bar splits key from player; bar > 0 rejects payloads with an empty key or
            // no bar.
            int bar = s.LastIndexOf('|');
            if (bar > 0) ApplyBoard(s.Substring(0, bar), s.Substring(bar + 1));
        }

        private void OnState(ulong sender, FastBufferReader r)
        {
            if (IsHost) return;
            try
            {
                // On a parse failure the warning is logged and the current state is kept.
                _p.State.Replace(JsonConvert.DeserializeObject<Assignments>(Read(r)));
                _gotHostState = true;
                // A late answer from the host also turns off LocalOnly.
                LocalOnly = false;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Bad state from host: " + e.Message); }
        }

        private void SendReq() { _reqSentAt = Time.unscaledTime; _reqTries++; Send(MsgReq, string.Empty, 0ul); }

        private static string Read(FastBufferReader r)
        {
            string s;
            r.ReadValueSafe(out s);
            return s ?? string.Empty;
        }

        private static void Send(string msg, string payload, ulong to)
        {
            try
            {
                // The buffer starts at the string's encoded size plus 16 bytes and may grow to at
                // least 64 KB. The using block disposes the Temp allocation.
                int size = FastBufferWriter.GetWriteSize(payload) + 16;
                using (var w = new FastBufferWriter(size, Allocator.Temp, Math.Max(size, 64 * 1024)))
                {
                    w.WriteValueSafe(payload);
                    // Fragmented delivery lets a state larger than one packet arrive whole and in
                    // order.
                    NM.CustomMessagingManager.SendNamedMessage(msg, to, w, NetworkDelivery.ReliableFragmentedSequenced);
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Send " + msg + " failed: " + e.Message); }
        }

        private static void Send(string msg, string payload, List<ulong> to)
        {
            try
            {
                int size = FastBufferWriter.GetWriteSize(payload) + 16;
                using (var w = new FastBufferWriter(size, Allocator.Temp, Math.Max(size, 64 * 1024)))
                {
                    w.WriteValueSafe(payload);
                    NM.CustomMessagingManager.SendNamedMessage(msg, to, w, NetworkDelivery.ReliableFragmentedSequenced);
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Send " + msg + " failed: " + e.Message); }
        }

        public static string NameOf(ulong clientId)
        {
            // If the name lookup throws, a "Player <id>" label is used instead.
            try { return PlayerManager.Instance.GetPlayerName(clientId); }
            catch { return "Player " + clientId; }
        }

        public static string LocalName() { return NM != null ? NameOf(NM.LocalClientId) : null; }

        public static List<string> PresentPlayers()
        {
            var list = new List<string>();
            try
            {
                // Sorting by client id keeps the name order stable across calls; empty and
                // repeated names are dropped, and any exception returns the names gathered so far.
                foreach (ulong id in PlayerManager.Instance.players.Keys.OrderBy(k => k))
                {
                    string n = NameOf(id);
                    if (!string.IsNullOrEmpty(n) && !list.Contains(n)) list.Add(n);
                }
            }
            catch { }
            return list;
        }

        private static string TavernName()
        {
            try
            {
                // The field is read by reflection. When its value has a Value property, as a
                // network variable wrapper does, that property is used, otherwise the value
                // itself; every failure yields an empty name.
                var f = typeof(GameStatus).GetField("tavernName",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                object v = f != null ? f.GetValue(GameStatus.Instance) : null;
                if (v == null) return string.Empty;
                var prop = v.GetType().GetProperty("Value");
                object raw = prop != null ? prop.GetValue(v, null) : v;
                return raw == null ? string.Empty : raw.ToString();
            }
            catch { return string.Empty; }
        }
    }
}
