using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace BoardRoles
{
    public partial class Plugin : BaseUnityPlugin
    {
        public ConfigEntry<KeyCode> MenuKey;
        internal ModWindow Window { get; private set; }
    }
}
