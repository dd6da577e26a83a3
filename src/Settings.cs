/*
 * Holds the mod's config entries, bound once by Plugin before anything reads them.
 */
using BepInEx.Configuration;
using System.Collections.Generic;

namespace CysaLia.BlastFurnace
{
    internal static class Settings
    {
        public static readonly Dictionary<string, ConfigEntry<bool>> Ores = new Dictionary<string, ConfigEntry<bool>>();
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<float> Speed;
        public static ConfigEntry<float> Coal;
        public static ConfigEntry<int> OreCapacity;
        public static ConfigEntry<int> CoalCapacity;

        public static void Bind(ConfigFile config)
        {
            int order = 100;
            // Each entry gets the next lower Order, counting down from 100, so a configuration
            // manager lists them in the order they are bound here; all are marked admin-only.
            ConfigEntry<T> BindEntry<T>(string section, string key, T value, string description, AcceptableValueBase range = null)
            {
                return config.Bind(section, key, value, new ConfigDescription(description, range, new ConfigurationManagerAttributes { IsAdminOnly = true, Order = order-- }));
            }

            Enabled = BindEntry("1 - General", "Enabled", true, "The blast furnace takes the ores ticked under \"2 - Ores\" and smelts them at the speed below. Off: the blast furnace works as in the base game (any of those ores already in it still finish).");
            // The range starts at 1, so SecPerProduct's division never divides by zero and never
            // slows the ores below the regular furnace.
            Speed = BindEntry("1 - General", "Speed", 4f, "How many times faster than the regular furnace the blast furnace smelts those ores. 4 = four times as fast; 1 = as slow as the regular furnace.", new AcceptableValueRange<float>(1f, 20f));
            Coal = BindEntry("1 - General", "Coal per ore", 1f, "Coal those ores burn, compared with the regular furnace. 1 = the same coal per ore (it just burns faster), 0.5 = half, 0 = none (it still needs some coal in it to run).", new AcceptableValueRange<float>(0f, 5f));
            // Apply uses a capacity only when it is above 0; 0 keeps the blast furnace prefab's
            // own capacity.
            OreCapacity = BindEntry("1 - General", "Ore capacity", 0, "How much ore the blast furnace holds, all kinds together (black metal and flametal too). 0 = the game's own.", new AcceptableValueRange<int>(0, 100));
            CoalCapacity = BindEntry("1 - General", "Coal capacity", 0, "How much coal the blast furnace holds. 0 = the game's own.", new AcceptableValueRange<int>(0, 200));

            // Keys are prefab names, compared with the game object name of each conversion's
            // source item. They decide which conversions Apply removes and adds back, and which
            // queued ore IsFast accepts; an unticked ore is still removed from the blast furnace's
            // list.
            Ores["CopperOre"] = BindEntry("2 - Ores", "Copper ore", true, "The blast furnace smelts copper ore into copper.");
            Ores["TinOre"] = BindEntry("2 - Ores", "Tin ore", true, "The blast furnace smelts tin ore into tin.");
            Ores["IronScrap"] = BindEntry("2 - Ores", "Scrap iron", true, "The blast furnace smelts scrap iron into iron.");
            Ores["SilverOre"] = BindEntry("2 - Ores", "Silver ore", true, "The blast furnace smelts silver ore into silver.");
        }
    }
}
