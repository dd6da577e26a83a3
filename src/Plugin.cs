/*
 * Plugin entry point: binds the settings, then patches only if the GetQueuedOre delegate was
 * found, since IsFast calls it. If patching throws, the plugin's own patches are removed and it
 * stays off. Once patched, local setting changes and settings synced from the server both reapply
 * to loaded blast furnaces. The network attributes require every player to have the mod at a
 * matching minor version, and its settings are admin-only.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace CysaLia.BlastFurnace
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    [SynchronizationMode(AdminOnlyStrictness.Always)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "cysalia.blastfurnace";
        public const string PluginName = "RenreFen Ascended";
        public const string PluginVersion = "1.0.0";
        internal static ManualLogSource Log;

        void Awake()
        {
            Log = Logger;
            Settings.Bind(Config);
            if (!Furnaces.Ready)
            {
                Log.LogError(PluginName + " can't find Smelter.GetQueuedOre in this game version; the blast furnace stays as the game has it.");
                return;
            }
            var harmony = new Harmony(PluginGuid);
            try { harmony.PatchAll(Assembly.GetExecutingAssembly()); }
            catch (Exception error) { harmony.UnpatchSelf(); Log.LogError(PluginName + " could not hook into this game version; the blast furnace stays as the game has it. " + error); return; }

            Config.SettingChanged += (_, __) => Furnaces.ApplyToLoaded();
            SynchronizationManager.OnConfigurationSynchronized += (_, __) => Furnaces.ApplyToLoaded();
            Log.LogInfo($"{PluginName} {PluginVersion} ready ({Settings.Speed.Value:0.##}x speed, {Settings.Coal.Value:0.##}x coal).");
        }
    }
}
