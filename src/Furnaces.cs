using HarmonyLib;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace CysaLia.BlastFurnace
{
    internal static class Furnaces
    {
        /// <summary>
        /// Looked up by name because it is not public; when missing, QueuedOre is null and the
        /// plugin stops before patching.
        /// </summary>
        static readonly MethodInfo GetQueuedOre = AccessTools.Method(typeof(Smelter), "GetQueuedOre");
        static readonly Func<Smelter, string> QueuedOre = GetQueuedOre != null ? AccessTools.MethodDelegate<Func<Smelter, string>>(GetQueuedOre) : null;
        public static bool Ready => QueuedOre != null;

        const string BlastFurnaceName = "$piece_blastfurnace";
        static Smelter regular, blast;
        public static bool IsBlastFurnace(Smelter smelter) => smelter.m_name == BlastFurnaceName;

        static Smelter Regular() => Prefab(ref regular, "smelter");
        static Smelter Blast() => Prefab(ref blast, "blastfurnace");
        static Smelter Prefab(ref Smelter cache, string name)
        {
            // Cached only once found; before ZNetScene exists this returns null and a later call
            // tries again.
            if (cache == null && ZNetScene.instance != null)
            {
                var prefab = ZNetScene.instance.GetPrefab(name);
                cache = prefab != null ? prefab.GetComponent<Smelter>() : null;
            }
            return cache;
        }
        /// <summary>The regular furnace's own item conversion for the ore.</summary>
        public static Smelter.ItemConversion RegularConversion(string ore)
        {
            var regular = Regular();
            // Checks only that the ore is listed, not that it is ticked, so GetItemConversion
            // still finds a conversion for an unticked ore already inside and it can finish.
            return regular != null && Settings.Ores.ContainsKey(ore) ? regular.m_conversion.Find(c => c.m_from != null && c.m_from.gameObject.name == ore) : null;
        }

        /// <summary>
        /// Gives the blast furnace input conversions for the ticked ores, built from the regular furnace's list instead of written out here.
        /// The ores' own conversions are removed first, so one ticked off no longer goes in.
        /// </summary>
        public static void Apply(Smelter furnace)
        {
            var blast = Blast();
            if (Regular() == null || blast == null) return;
            // Removing first keeps repeated calls from adding duplicates and drops ores that have
            // been unticked or disabled.
            furnace.m_conversion.RemoveAll(c => c.m_from != null && Settings.Ores.ContainsKey(c.m_from.gameObject.name));
            if (Settings.Enabled.Value)
                foreach (var ore in Settings.Ores)
                    if (ore.Value.Value && RegularConversion(ore.Key) is Smelter.ItemConversion conversion)
                        furnace.m_conversion.Add(conversion);
            // Reading from the prefab each time lets a capacity reset to 0, or turning the plugin
            // off, restore the game's value.
            furnace.m_maxOre = Settings.Enabled.Value && Settings.OreCapacity.Value > 0 ? Settings.OreCapacity.Value : blast.m_maxOre;
            furnace.m_maxFuel = Settings.Enabled.Value && Settings.CoalCapacity.Value > 0 ? Settings.CoalCapacity.Value : blast.m_maxFuel;
        }

        /// <summary>Every blast furnace loaded right now gets the settings: when they change, or when the server's settings arrive.</summary>
        public static void ApplyToLoaded()
        {
            foreach (var furnace in UnityEngine.Object.FindObjectsByType<Smelter>(FindObjectsSortMode.None))
                if (IsBlastFurnace(furnace))
                    Apply(furnace);
        }

        /// <summary>The smelting time the blast furnace's ticked ores take: the regular furnace's divided by the speed setting.</summary>
        public static float SecPerProduct(Smelter smelter) => IsFast(smelter) ? Regular().m_secPerProduct / Settings.Speed.Value : smelter.m_secPerProduct;
        /// <summary>The coal the blast furnace's ticked ores use, the regular furnace's times the coal setting.</summary>
        public static float CoalPerOre(Smelter smelter) => IsFast(smelter) ? Regular().m_fuelPerProduct * Settings.Coal.Value : smelter.m_fuelPerProduct;
        /// <summary>
        /// Decided by the ore being smelted now, not by its tick, so an unticked ore already queued
        /// keeps the fast rate until it finishes.
        /// </summary>
        public static bool IsFast(Smelter smelter) => Settings.Enabled.Value && IsBlastFurnace(smelter) && Regular() != null && Settings.Ores.ContainsKey(QueuedOre(smelter));

        /// <summary>
        /// Logs the smelting rates.
        /// Logs a warning when one of the ticked ores isn't in the regular furnace's list any more.
        /// </summary>
        public static void LogRates()
        {
            var regular = Regular();
            var blast = Blast();
            if (regular == null || blast == null)
            {
                Plugin.Log.LogWarning("Can't find the regular furnace or the blast furnace (the game changed); the blast furnace stays as the game has it.");
                return;
            }
            // Listed ores the regular furnace lacks get no conversion in Apply, so they are
            // reported here once.
            var missing = Settings.Ores.Keys.Where(ore => RegularConversion(ore) == null).ToArray();
            if (missing.Length > 0)
                Plugin.Log.LogWarning("The regular furnace doesn't take " + string.Join(", ", missing) + " (the game changed); the blast furnace won't either.");
            Plugin.Log.LogInfo($"Regular furnace: {regular.m_secPerProduct:0.#} s and {regular.m_fuelPerProduct} coal per ore. " +
                $"Blast furnace: {blast.m_secPerProduct:0.#} s and {blast.m_fuelPerProduct} coal per ore, holds {blast.m_maxOre} ore and {blast.m_maxFuel} coal; the regular furnace's ores take " +
                $"{regular.m_secPerProduct / Settings.Speed.Value:0.##} s and {regular.m_fuelPerProduct * Settings.Coal.Value:0.##} coal there.");
        }
    }
}
