/*
 * Keeps the order boards (OrderStickersDesk) in step with the role assignments. Harmony patches at
 * the end of the file register and unregister desks and filter each order the game tries to post.
 * Tick, driven every frame by the plugin, rebuilds a board only when the players present, their
 * roles, the menu or the number of desks changes. A rebuild wipes a board's stickers and replays
 * every client order through the game's own OnOrderAdded, so the OrderAddedPatch prefix decides
 * per order through ShouldShow. Each board also gets a nameplate above its sticker panel, showing
 * its owner and any menu roles nobody holds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace BoardRoles
{
    internal class Boards
    {
        /// <summary>
        /// The game's private desk and sticker members are looked up once by name. Each accessor
        /// below returns null when its lookup failed or its argument is null, so every caller
        /// checks the result.
        /// </summary>
        private static readonly FieldInfo StickersFI = AccessTools.Field(typeof(OrderStickersDesk), "orderStickers");
        private static readonly FieldInfo PanelFI = AccessTools.Field(typeof(OrderStickersDesk), "stickersPanel");
        private static readonly FieldInfo PrefabFI = AccessTools.Field(typeof(OrderStickersDesk), "orderStickerPrefab");
        private static readonly FieldInfo BgFI = AccessTools.Field(typeof(OrderSticker), "bgImage");
        private static readonly FieldInfo TextFI = AccessTools.Field(typeof(OrderSticker), "stickerText");
        private static readonly MethodInfo OnOrderAddedMI = AccessTools.Method(typeof(OrderStickersDesk), "OnOrderAdded");

        private readonly Plugin _p;
        /// <summary>
        /// Filled by the spawn patch and emptied by the despawn patch; Tick also prunes entries
        /// whose Unity objects were destroyed.
        /// </summary>
        private readonly HashSet<OrderStickersDesk> _desks = new HashSet<OrderStickersDesk>();

        public IEnumerable<OrderStickersDesk> Desks
        {
            // The != null test uses Unity's overloaded comparison, so desks destroyed but still in
            // the set are skipped.
            get { return _desks.Where(d => d != null); }
        }

        public Boards(Plugin p) { _p = p; }

        private static List<OrderSticker> StickersRef(OrderStickersDesk o)
        {
            if (o == null || StickersFI == null) return null;
            return (List<OrderSticker>)StickersFI.GetValue(o);
        }

        private static Transform PanelRef(OrderStickersDesk o)
        {
            if (o == null || PanelFI == null) return null;
            return (Transform)PanelFI.GetValue(o);
        }

        private static OrderSticker PrefabRef(OrderStickersDesk o)
        {
            if (o == null || PrefabFI == null) return null;
            return (OrderSticker)PrefabFI.GetValue(o);
        }

        private static Image BgRef(OrderSticker o)
        {
            if (o == null || BgFI == null) return null;
            return (Image)BgFI.GetValue(o);
        }

        private static TMPro.TextMeshProUGUI TextRef(OrderSticker o)
        {
            if (o == null || TextFI == null) return null;
            return (TMPro.TextMeshProUGUI)TextFI.GetValue(o);
        }

        public void OnDeskSpawn(OrderStickersDesk d)
        {
            _desks.Add(d);
            // Clearing the signature makes the next Tick rebuild every board, including this new
            // one.
            _lastSig = string.Empty;
        }

        public void OnDeskDespawn(OrderStickersDesk d)
        {
            _desks.Remove(d);
            TMPro.TextMeshProUGUI t;
            // The nameplate is a separate object parented beside the panel, so it is destroyed
            // here along with its entry.
            if (_plates.TryGetValue(d, out t))
            {
                if (t != null) UnityEngine.Object.Destroy(t.gameObject);
                _plates.Remove(d);
            }
        }

        // The board's rounded position serves as its id.
        public static string KeyOf(OrderStickersDesk d)
        {
            // Each coordinate is rounded to one decimal and written with invariant culture, so the
            // separator is always a dot, e.g. position (1.234, 0.81, -3.96) becomes "1.2,0.8,-4".
            Vector3 p = d.transform.position;
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", Mathf.Round(p.x * 10f) / 10f, Mathf.Round(p.y * 10f) / 10f, Mathf.Round(p.z * 10f) / 10f);
        }

        /// <summary>
        /// One nameplate per desk, created lazily by GetPlate.
        /// </summary>
        private readonly Dictionary<OrderStickersDesk, TMPro.TextMeshProUGUI> _plates =
            new Dictionary<OrderStickersDesk, TMPro.TextMeshProUGUI>();
        /// <summary>
        /// Unscaled time before which Tick returns at once.
        /// </summary>
        private float _nextTick;
        /// <summary>
        /// Summary of what the boards were last built from; an empty value forces a rebuild.
        /// </summary>
        private string _lastSig = string.Empty;
        /// <summary>
        /// Names of the players present at the last Tick; ShouldShow and UpdatePlate read it.
        /// </summary>
        private List<string> _present = new List<string>();
        /// <summary>
        /// Bitwise OR of the role masks of every present player.
        /// </summary>
        private Role _claimed;

        /// <summary>
        /// Bitwise OR of the roles of every recipe on the current menu.
        /// </summary>
        private Role _onMenu;
        /// <summary>
        /// Item id to role cache; cleared whenever GameStatus is absent.
        /// </summary>
        private readonly Dictionary<ushort, Role> _itemRole = new Dictionary<ushort, Role>();

        public void Tick()
        {
            // Runs at most twice a second, on unscaled time so it keeps running while game time is
            // paused.
            if (Time.unscaledTime < _nextTick) return;
            _nextTick = Time.unscaledTime + 0.5f;

            _desks.RemoveWhere(d => d == null);

            if (GameStatus.Instance == null) { _itemRole.Clear(); return; }

            _present = Net.PresentPlayers();
            _claimed = Role.None;
            // Example: one present player holding role bits 0b001 and another holding 0b100 give a
            // claimed mask of 0b101.
            foreach (string n in _present) _claimed |= _p.State.RolesOf(n);
            _onMenu = MenuRoles();

            // The boards are rebuilt only when something they show might have changed.
            string sig = _p.State.Version + "|" + string.Join(",", _present.ToArray()) + "|" + (int)_onMenu + "|" + _desks.Count;
            // State version 7, players A and B, menu mask 3 and two desks give "7|A,B|3|2". Any
            // change to one of these parts rebuilds every board.
            if (sig != _lastSig)
            {
                _lastSig = sig;
                foreach (OrderStickersDesk d in Desks) Rebuild(d);
            }
            // Plates are repositioned on every tick, not just after a rebuild, so they follow the
            // panel even when nothing they show has changed.
            foreach (OrderStickersDesk d in Desks) PlacePlate(d);
        }

        public Role RoleOfItem(ushort itemId)
        {
            Role r;
            if (_itemRole.TryGetValue(itemId, out r)) return r;

            // A failed or throwing recipe lookup leaves the role as None.
            r = Role.None;
            try
            {
                RecipeData data;
                if (RecipeManager.Instance != null && RecipeManager.Instance.GetRecipeDataByProductItemDataId(itemId, out data) && data != null)
                    r = Roles.FromRecipeType(data.type);
            }
            catch { }

            // Results, None included, are cached only while RecipeManager exists, so a lookup made
            // before it exists is retried on a later call.
            if (RecipeManager.Instance != null) _itemRole[itemId] = r;   // null stays uncached
            return r;
        }

        private Role MenuRoles()
        {
            Role r = Role.None;
            try
            {
                RecipeManager rm = RecipeManager.Instance;
                if (rm == null || rm.menuRecipes == null) return r;
                // An exception part way through returns the roles gathered up to that point.
                for (int i = 0; i < rm.menuRecipes.Count; i++)
                {
                    RecipeData data = rm.GetRecipeDataById(rm.menuRecipes[i]);
                    if (data != null) r |= Roles.FromRecipeType(data.type);
                }
            }
            catch { }
            return r;
        }

        private string Owner(OrderStickersDesk d) { return _p.State.BoardOwner(KeyOf(d)); }

        public bool ShouldShow(OrderStickersDesk d, ushort itemId, out bool unclaimed)
        {
            Role role = RoleOfItem(itemId);
            // An order counts as unclaimed when it has a role and that role shares no bit with the
            // present players' claimed mask.
            unclaimed = role != Role.None && (_claimed & role) == 0;

            string owner = Owner(d);
            // Boards with no owner, or whose owner is not present, show everything. Orders with no
            // role, or with a role nobody holds, also show everywhere. Otherwise the order shows
            // only if the owner's mask overlaps it. Example: an owner with 0b010 sees a 0b010
            // order but not a claimed 0b001 one.
            if (owner == null || !_present.Contains(owner)) return true;
            if (role == Role.None || unclaimed) return true;
            return (_p.State.RolesOf(owner) & role) != 0;
        }

        public void TintLast(OrderStickersDesk d)
        {
            // Only the last sticker is tinted. This relies on being called just after the game
            // appended the new sticker to the end of its list.
            if (!_p.TintUnclaimed.Value) return;
            List<OrderSticker> s = StickersRef(d);
            if (s == null || s.Count == 0) return;
            OrderSticker o = s[s.Count - 1];
            if (o == null) return;
            Image bg = BgRef(o);
            // The reddish tint keeps the sticker's existing alpha.
            if (bg != null) bg.color = new Color(1f, 0.62f, 0.55f, bg.color.a);
        }

        public List<OrderSticker> StickersOf(OrderStickersDesk d) { return StickersRef(d); }

        private bool _rebuilding;

        private void Rebuild(OrderStickersDesk d)
        {
            // The flag blocks re-entry while OnOrderAdded is being replayed through the patched
            // method.
            if (_rebuilding || d == null || OrdersManager.Instance == null || OnOrderAddedMI == null) return;
            _rebuilding = true;
            try
            {
                List<OrderSticker> stickers = StickersRef(d);
                if (stickers != null)
                {
                    // The game's sticker objects are destroyed and its list cleared before the
                    // replay, so no sticker is shown twice.
                    foreach (OrderSticker s in stickers) if (s != null) UnityEngine.Object.Destroy(s.gameObject);
                    stickers.Clear();
                }

                Unity.Netcode.NetworkList<V3Ushort> orders = OrdersManager.Instance.clientOrders;
                // Each client order is replayed through the real OnOrderAdded, so the prefix patch
                // filters it and the postfix tints it exactly as for a live order.
                for (int i = 0; i < orders.Count; i++)
                {
                    V3Ushort o = orders[i];   // y itemId, z isReceived
                    OnOrderAddedMI.Invoke(d, new object[] { o.y, o.z != 0 });
                }
                UpdatePlate(d);
            }
            catch (Exception e) { Plugin.Log.LogError("Rebuild failed: " + e); }
            finally { _rebuilding = false; }
        }

        private void UpdatePlate(OrderStickersDesk d)
        {
            TMPro.TextMeshProUGUI pl = GetPlate(d);
            if (pl == null) return;

            string owner = Owner(d);
            var sb = new StringBuilder();
            // A board with no owner shows everyone's orders, so its plate just says so in small
            // text.
            if (owner == null)
            {
                sb.Append("<size=75%>Everyone</size>");
            }
            else
            {
                bool here = _present.Contains(owner);
                sb.Append("<b>").Append(owner).Append("</b>");
                // Matches ShouldShow: an owner who is not present gets no filtering.
                if (!here) sb.Append(" <size=70%>(not here, showing all)</size>");
                sb.Append("\n<size=70%>").Append(Roles.List(_p.State.RolesOf(owner))).Append("</size>");
            }
            // There on the menu but nobody holds it.
            Role gap = UnclaimedOnMenu;
            if (gap != Role.None) sb.Append("\n<color=#FF6A50><size=70%>Nobody is on: ").Append(Roles.List(gap)).Append("</size></color>");
            pl.text = sb.ToString();
        }

        /// <summary>
        /// Example: menu mask 0b0111 and claimed mask 0b0101 leave 0b0010, a menu role nobody
        /// present holds.
        /// </summary>
        public Role UnclaimedOnMenu { get { return _onMenu & ~_claimed; } }

        private TMPro.TextMeshProUGUI GetPlate(OrderStickersDesk d)
        {
            TMPro.TextMeshProUGUI pl;
            if (_plates.TryGetValue(d, out pl) && pl != null) return pl;

            Transform panel = PanelRef(d);
            // The plate is parented beside the sticker panel, so a panel without a parent gets no
            // plate.
            if (panel == null || panel.parent == null) return null;

            var go = new GameObject("BoardRolesNameplate", typeof(RectTransform));
            go.transform.SetParent(panel.parent, false);
            go.layer = panel.gameObject.layer;
            var le = go.AddComponent<LayoutElement>();
            // ignoreLayout keeps any layout group on the parent from moving or resizing the plate;
            // PlacePlate positions it by hand.
            le.ignoreLayout = true;
            pl = go.AddComponent<TMPro.TextMeshProUGUI>();

            pl.alignment = TMPro.TextAlignmentOptions.Bottom;
            pl.enableWordWrapping = false;
            pl.overflowMode = TMPro.TextOverflowModes.Overflow;
            // The plate does not catch UI raycasts aimed at the board.
            pl.raycastTarget = false;

            // The template supplies the font.
            TMPro.TextMeshProUGUI tmpl = null;
            // The font, material and colour come from the sticker prefab's text, scaled by the
            // configured factor. Without that text, the plate keeps the default font at size 36.
            try { if (PrefabRef(d) != null) tmpl = TextRef(PrefabRef(d)); } catch { }
            if (tmpl != null)
            {
                pl.font = tmpl.font;
                pl.fontSharedMaterial = tmpl.fontSharedMaterial;
                pl.color = tmpl.color;
                pl.fontSize = tmpl.fontSize * _p.NameplateTextScale.Value;
            }
            else pl.fontSize = 36f;
            _plates[d] = pl;
            // Placed at once, so a new plate does not wait for the next tick to be positioned.
            PlacePlate(d);
            return pl;
        }

        /// <summary>
        /// Reused buffer for GetWorldCorners, shared by PlacePlate and FindLookedAtDesk.
        /// </summary>
        private readonly Vector3[] _corners = new Vector3[4];

        private void PlacePlate(OrderStickersDesk d)
        {
            TMPro.TextMeshProUGUI pl;
            if (!_plates.TryGetValue(d, out pl) || pl == null) return;

            Transform panel = PanelRef(d);
            RectTransform rt = panel != null ? panel.GetComponent<RectTransform>() : null;
            Transform parent = pl.rectTransform.parent;
            if (rt == null || parent == null) return;

            // The panel's world corners give its width where it sits, so the plate is
            // centred above it whatever its size.
            rt.GetWorldCorners(_corners);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order.
            // Indices 1 and 2 are the panel's top edge, converted into the plate parent's local
            // space.
            Vector3 tl = parent.InverseTransformPoint(_corners[1]);
            Vector3 tr = parent.InverseTransformPoint(_corners[2]);

            RectTransform r = pl.rectTransform;
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
            // With the pivot at the bottom centre, the text grows upward from the placed point.
            r.pivot = new Vector2(0.5f, 0f);
            // Example: top corners at local x -150 and 150 give a width of 300; a panel narrower
            // than 100 still gets a 100-wide plate.
            r.sizeDelta = new Vector2(Mathf.Max(100f, Mathf.Abs(tr.x - tl.x)), 10f);
            // The plate sits at the middle of the top edge, raised by the configured offset in the
            // parent's units.
            r.localPosition = (tl + tr) * 0.5f + new Vector3(0f, _p.NameplateOffset.Value, 0f);
            r.localRotation = Quaternion.identity;
            r.localScale = Vector3.one;
        }

        public OrderStickersDesk FindLookedAtDesk()
        {
            Camera cam = Camera.main;
            if (cam == null) return null;
            OrderStickersDesk best = null;
            // Starting from the configured angle means only a desk inside that cone, 15 degrees by
            // default, can win.
            float bestAngle = _p.InteractAngle.Value;
            foreach (OrderStickersDesk d in Desks)
            {
                Vector3 target = d.transform.position;
                Transform panel = PanelRef(d);
                RectTransform rt = panel != null ? panel.GetComponent<RectTransform>() : null;
                if (rt != null)
                {
                    rt.GetWorldCorners(_corners);
                    // The midpoint of the bottom-left and top-right corners is the panel's centre;
                    // without a panel the desk's own position is used.
                    target = (_corners[0] + _corners[2]) * 0.5f;
                }
                Vector3 to = target - cam.transform.position;
                if (to.magnitude > _p.InteractDistance.Value) continue;
                float a = Vector3.Angle(cam.transform.forward, to);
                // The smallest angle within reach wins; a tie keeps the earlier desk.
                if (a < bestAngle) { bestAngle = a; best = d; }
            }
            return best;
        }
    }

    [HarmonyPatch(typeof(OrderStickersDesk), "OnNetworkSpawn")]
    internal static class DeskSpawnPatch
    {
        /// <summary>
        /// Registered after the game's spawn code has run.
        /// </summary>
        private static void Postfix(OrderStickersDesk __instance) { Plugin.Inst.Boards.OnDeskSpawn(__instance); }
    }

    [HarmonyPatch(typeof(OrderStickersDesk), "OnNetworkDespawn")]
    internal static class DeskDespawnPatch
    {
        /// <summary>
        /// Runs before the game's despawn code, while the desk is still intact.
        /// </summary>
        private static void Prefix(OrderStickersDesk __instance) { Plugin.Inst.Boards.OnDeskDespawn(__instance); }
    }

    [HarmonyPatch(typeof(OrderStickersDesk), "OnOrderAdded")]
    internal static class OrderAddedPatch
    {
        private static bool Prefix(OrderStickersDesk __instance, ushort itemId, ref int __state)
        {
            // -1 tells the postfix not to tint.
            __state = -1;
            // Ask first whether this order is going to show, and then let the original run.
            // Postfix then recolours whatever landed last as unclaimed.
            try
            {
                bool unclaimed;
                // Returning false skips the game's OnOrderAdded, so the sticker is never created
                // on this board.
                if (!Plugin.Inst.Boards.ShouldShow(__instance, itemId, out unclaimed)) return false;
                // For an unclaimed order, the sticker count before the original runs is stored so
                // the postfix can tell whether a sticker was added.
                if (unclaimed) __state = Plugin.Inst.Boards.StickersOf(__instance) == null ? -1 : Plugin.Inst.Boards.StickersOf(__instance).Count;
                return true;
            }
            catch (Exception e) { Plugin.Log.LogError(e); return true; }
        }

        private static void Postfix(OrderStickersDesk __instance, int __state)
        {
            if (__state < 0) return;
            try
            {
                List<OrderSticker> s = Plugin.Inst.Boards.StickersOf(__instance);
                // A tint happens only if the list grew, so an order the original did not post
                // recolours nothing.
                if (s != null && s.Count > __state) Plugin.Inst.Boards.TintLast(__instance);
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }
}
