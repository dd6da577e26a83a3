using System;
using System.IO;
using UnityEngine;
using Xunit;

// Patches and settings are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CysaLia.BlastFurnace.Tests
{
    /// <summary>The plug-in, loaded once for the run as the loader does, and the game woken after it.</summary>
    static class Game
    {
        public static readonly Plugin Plugin;
        /// <summary>What the console showed while loading.</summary>
        public static readonly string LoadLog;

        static Game()
        {
            if (Directory.Exists("BepInEx"))
                Directory.Delete("BepInEx", true);
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            new GameObject("_NetScene").AddComponent<ZNetScene>();
            Console.SetOut(console);
            LoadLog = log.ToString();
        }

        /// <summary>A furnace built in the game from its prefab.</summary>
        public static Smelter Build(string prefab) => UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab)).GetComponent<Smelter>();
    }

    public class LoadTests
    {
        [Fact]
        public void LoadingPatchesAndLogsTheRates()
        {
            Assert.Contains("RenreFen Ascended 1.0.0 ready (4x speed, 1x coal).", Game.LoadLog);
            Assert.Contains("Regular furnace: 30 s and 2 coal per ore.", Game.LoadLog);
            Assert.Contains("the regular furnace's ores take 7.5 s and 2 coal there.", Game.LoadLog);
        }
    }
}
