/*
 * BepInEx entry point. Awake binds the config entries, builds the state, networking, board and UI
 * objects, and applies every Harmony patch in the assembly. Each frame, Update ticks networking
 * before the boards, so state the host sends or loads is in place before the boards read it, and
 * then handles the keys. OnGUI and LateUpdate forward to the two windows.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace BoardRoles
{
    // The game prints the whole menu on its order boards (OrderStickersDesk).
    // This mod lets players say whose board is whose: an order appears only on the boards
    // of a player with the matching role, and an order nobody has a role for goes on
    // every board so it can't be missed. The assignment is saved per tavern.

    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("Hamburger.ReOpenTheTavern", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.valneza.itemqueuer", BepInDependency.DependencyFlags.SoftDependency)]
    public partial class Plugin : BaseUnityPlugin
    {
        public const string Guid = "lorviria.boardroles";
        public const string Name = "Board Roles";
        public const string Version = "1.2.1";

        internal static Plugin Inst;
        internal static BepInEx.Logging.ManualLogSource Log;

        internal ConfigEntry<KeyCode> InteractKey;
        internal ConfigEntry<KeyCode> RolesKey;
        internal ConfigEntry<float> InteractDistance;
        internal ConfigEntry<float> InteractAngle;
        internal ConfigEntry<float> NameplateOffset;
        internal ConfigEntry<float> NameplateTextScale;
        internal ConfigEntry<bool> TintUnclaimed;

        internal RolesState State;
        internal Net Net;
        internal Boards Boards;
        internal RolesUI UI;

        void Awake()
        {
            // Static handle used by the Harmony patch classes, which have no instance of their
            // own.
            Inst = this;
            Log = Logger;

            MenuKey = Config.Bind("Controls", "MenuKey", KeyCode.F9, "Opens Board Roles.");
            InteractKey = Config.Bind("Keys", "BoardKey", KeyCode.E,
                "Press while looking at an order board to assign it.");
            RolesKey = Config.Bind("Keys", "RolesKey", KeyCode.F7,
                "Open the roles window from anywhere.");
            InteractDistance = Config.Bind("Board", "InteractDistance", 4f,
                "How close you need to be to an order board (meters).");
            InteractAngle = Config.Bind("Board", "InteractAngle", 15f,
                "How directly you need to look at the board (degrees).");
            NameplateOffset = Config.Bind("Board", "NameplateOffset", 30f,
                "Gap between the top of the stickers and the name, in board units. Raise it if the name overlaps stickers.");
            NameplateTextScale = Config.Bind("Board", "NameplateTextScale", 1.4f,
                "Name text size relative to sticker text.");
            TintUnclaimed = Config.Bind("Board", "TintUnclaimed", true,
                "Tint stickers for orders nobody has a role for.");

            // Saved assignments live in one JSON file in the BepInEx config folder.
            State = new RolesState(Path.Combine(Paths.ConfigPath, "BoardRoles_saved.json"));
            Net = new Net(this);
            Boards = new Boards(this);
            UI = new RolesUI(this);
            Window = new ModWindow(this);

            // PatchAll applies every [HarmonyPatch] class in this assembly, including the desk
            // spawn, despawn and order patches.
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
            Log.LogInfo($"{Name} {Version} loaded");
        }

        void Update()
        {
            try
            {
                Net.Tick();
                Boards.Tick();
                if (Input.GetKeyDown(MenuKey.Value))
                {
                    Window.Open = !Window.Open;
                }

                // While the roles window is open, only Escape or the roles key is handled, and
                // they close it; every other key waits.
                if (UI.IsOpen)
                {
                    if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(RolesKey.Value)) UI.Close();
                    return;
                }
                // Board and roles keys are skipped when RolesUI.PlayerIsFree reports false.
                if (!RolesUI.PlayerIsFree()) return;

                if (Input.GetKeyDown(InteractKey.Value))
                {
                    // The board key opens the assignment window only when a desk is within reach
                    // and inside the view cone.
                    var desk = Boards.FindLookedAtDesk();
                    if (desk != null) UI.OpenForBoard(desk);
                }
                else if (Input.GetKeyDown(RolesKey.Value))
                {
                    // Only useful inside a tavern.
                    if (Game.Instance != null) UI.OpenRoles();
                }
            }
            catch (Exception e) { Log.LogError(e); }
        }

        void LateUpdate() => UI.LateUpdate();

        void OnGUI()
        {
            // OnGUI may run several times a frame; both Draw methods return early when their
            // window is closed.
            UI.Draw();
            Window.Draw();
        }
    }
}
