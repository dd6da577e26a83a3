/*
 * Checks the plug-in's furnaces, built with Game.Build, against its settings in
 * Game.Plugin.Config, one behaviour per test. Settings change only through Entry or Set, which
 * remember each key's value from before the test. Dispose, which xUnit calls after each test,
 * writes those values back so that the next test starts from the stored settings. Run advances a
 * furnace by calling UpdateSmelter once per second asked for.
 */
using BepInEx.Configuration;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace CysaLia.BlastFurnace.Tests
{
    /// <summary>One test a job; each puts back the settings it changed.</summary>
    public class JobTests : IDisposable
    {
        readonly Dictionary<string, string> before = new Dictionary<string, string>();

        /// <summary>The entry, with its value remembered so that Dispose puts it back.</summary>
        ConfigEntryBase Entry(string key)
        {
            var entry = Game.Plugin.Config.Find(key);
            // TryAdd keeps only the first value, so a key set twice in one test is still restored
            // to its value from before the test.
            before.TryAdd(key, entry.GetSerializedValue());
            return entry;
        }

        /// <summary>
        /// T must be the entry's own type, or the cast throws InvalidCastException.
        /// </summary>
        void Set<T>(string key, T value) => ((ConfigEntry<T>)Entry(key)).Value = value;

        public void Dispose()
        {
            foreach (var (key, text) in before)
                Game.Plugin.Config.Find(key).SetSerializedValue(text);
        }

        /// <summary>A furnace full of coal with one ore in it.</summary>
        static Smelter Loaded(string prefab, string ore)
        {
            var furnace = Game.Build(prefab);
            // Adds coal until the furnace refuses it, so the furnace starts at its full coal
            // capacity.
            while (furnace.OnAddFuel()) { }
            Assert.True(furnace.OnAddOre(ore));
            return furnace;
        }

        static void Run(Smelter furnace, int seconds)
        {
            for (var i = 0; i < seconds; i++)
                furnace.UpdateSmelter();
        }

        [Fact]
        public void SettingsAreWrittenAndHeldToTheirRanges()
        {
            Set("Ore capacity", 500);
            // Asking for 500 gives 100 on a new blast furnace, so the capacity is capped at 100.
            Assert.Equal(100, Game.Build("blastfurnace").m_maxOre);
            var file = File.ReadAllText(Path.Combine("BepInEx", "config", Plugin.PluginGuid + ".cfg"));
            foreach (var key in new[] { "Enabled", "Speed", "Coal per ore", "Ore capacity", "Coal capacity", "Copper ore", "Tin ore", "Scrap iron", "Silver ore" })
                Assert.Contains("\n" + key + " = ", file);
        }

        [Fact]
        public void BlastFurnaceTakesTheTickedOres()
        {
            Set("Tin ore", false);
            var furnace = Game.Build("blastfurnace");
            Assert.True(furnace.OnAddOre("CopperOre"));
            Assert.True(furnace.OnAddOre("BlackMetalScrap"));
            Assert.False(furnace.OnAddOre("TinOre"));
            Set("Ore capacity", 2);
            Assert.Equal(2, Game.Build("blastfurnace").m_maxOre);
            Set("Ore capacity", 0);
            // A capacity of 0 is not kept as zero: the new furnace holds 10.
            Assert.Equal(10, Game.Build("blastfurnace").m_maxOre);
            Set("Enabled", false);
            Assert.False(Game.Build("blastfurnace").OnAddOre("CopperOre"));
        }

        [Fact]
        public void RegularOresSmeltFastInTheBlastFurnaceOnly()
        {
            // Each tuple gives the step on which the single product appears, and one step earlier
            // the output is still empty.
            foreach (var (prefab, ore, seconds, product) in new[] { ("blastfurnace", "CopperOre", 8, "Copper"), ("blastfurnace", "BlackMetalScrap", 60, "BlackMetal"), ("smelter", "CopperOre", 30, "Copper") })
            {
                var furnace = Loaded(prefab, ore);
                Run(furnace, seconds - 1);
                Assert.Empty(furnace.m_output);
                Run(furnace, 1);
                Assert.Equal(new[] { product }, furnace.m_output);
            }
            // 2 coal per 7.5 s ore.
            var copper = Loaded("blastfurnace", "CopperOre");
            Run(copper, 3);
            // A full furnace holds 20 coal. Three steps at 2 coal per 7.5 s burn 6 / 7.5 = 0.8,
            // which leaves 19.2, compared to three decimals.
            Assert.Equal(20 - 3 * 2 / 7.5f, copper.m_fuel, 3);
        }

        [Fact]
        public void UntickedOreInsideStillFinishes()
        {
            var furnace = Loaded("blastfurnace", "CopperOre");
            // Unticking after loading refuses new copper, but the run below shows that the ore
            // already inside is not removed.
            Set("Copper ore", false);
            Assert.False(furnace.OnAddOre("CopperOre"));
            Run(furnace, 8);
            Assert.Equal(new[] { "Copper" }, furnace.m_output);
        }

        [Fact]
        public void HoverShowsTheFastRatesAndPutsTheFieldsBack()
        {
            var furnace = Loaded("blastfurnace", "CopperOre");
            Assert.Contains("7.5 s", furnace.OnHoverAddOre());
            Assert.Contains("2 coal per ore", furnace.OnHoverAddFuel());
            Assert.Contains("7.5 s", furnace.OnHoverEmptyOre());
            // The hover texts showed 7.5 s and 2 coal, yet the fields read back as 60 and 1, so
            // the hover calls must restore what they change.
            Assert.Equal(60f, furnace.m_secPerProduct);
            Assert.Equal(1, furnace.m_fuelPerProduct);
        }

        [Fact]
        public void LoadedFurnacesFollowSettingsAndServerSync()
        {
            var furnace = Game.Build("blastfurnace");
            Set("Ore capacity", 3);
            Assert.Equal(3, furnace.m_maxOre);
            // Called only so that Dispose remembers the coal capacity, because the server sync
            // below changes it without going through Set.
            Entry("Coal capacity");
            SynchronizationManager.ReceiveFromServer(Game.Plugin.Config, new Dictionary<string, string> { ["Coal capacity"] = "50" });
            Assert.Equal(50, furnace.m_maxFuel);
        }
    }
}
