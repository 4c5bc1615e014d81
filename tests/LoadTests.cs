/*
 * Checks the one-time load done in PluginTest's static constructor: the version line in the log,
 * the default E, F7 and F9 keys, a created state and the three patched hooks.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace BoardRoles.Tests
{
    public class LoadTests : PluginTest
    {
        [Fact]
        public void Load_BindsSettingsPatchesAndLogs()
        {
            Assert.Contains("Board Roles 1.2.1 loaded", LoadLog);
            Assert.Equal(KeyCode.E, P.InteractKey.Value);
            Assert.Equal(KeyCode.F7, P.RolesKey.Value);
            Assert.Equal(KeyCode.F9, P.MenuKey.Value);
            Assert.NotNull(P.State);
            // Only method names are compared, so any patched method with one of these names
            // passes.
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.Name).ToList();
            Assert.Contains("OnOrderAdded", patched);
            Assert.Contains("OnNetworkSpawn", patched);
            Assert.Contains("OnNetworkDespawn", patched);
        }
    }
}
