// The start: does the loader's and the game's part, then reads a player's commands, one a line.
using CysaLia.BlastFurnace;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;

// As the loader: the plug-in wakes and binds its settings file.
var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
// As the game: the prefabs are registered, then one furnace of each kind is built.
new GameObject("_NetScene").AddComponent<ZNetScene>();
// Keyed by prefab name, so any other name given to add or hover throws KeyNotFoundException, which
// the catch below reports.
var furnaces = new Dictionary<string, Smelter>();
foreach (var name in new[] { "smelter", "blastfurnace" })
    furnaces[name] = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(name)).GetComponent<Smelter>();

string line;
// Runs until the end of input. A blank line has no words and reaches the default case.
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words.Length > 0 ? words[0] : "")
        {
            case "add":
                var furnace = furnaces[words[1]];
                var item = words[2];
                // The name must be a registered prefab that carries an ItemDrop, or else the line
                // is refused.
                if (ZNetScene.instance.GetPrefab(item)?.GetComponent<ItemDrop>() == null)
                    throw new KeyNotFoundException("no item " + item);
                var count = words.Length > 3 ? int.Parse(words[3]) : 1;
                var taken = 0;
                for (var i = 0; i < count; i++)
                    if (item == "Coal" ? furnace.OnAddFuel() : furnace.OnAddOre(item))
                        taken++;
                Console.WriteLine($"{taken} of {count} {item} went into the {words[1]}.");
                break;
            case "hover":
                furnace = furnaces[words[1]];
                Console.WriteLine(furnace.OnHoverAddOre());
                Console.WriteLine(furnace.OnHoverAddFuel());
                Console.WriteLine(furnace.OnHoverEmptyOre());
                break;
            case "wait":
                var seconds = int.Parse(words[1]);
                // Each furnace gets one UpdateSmelter call per second asked for.
                for (var i = 0; i < seconds; i++)
                    foreach (var smelter in furnaces.Values)
                        smelter.UpdateSmelter();
                foreach (var (name, smelter) in furnaces)
                    Console.WriteLine($"{name}: ore [{string.Join(", ", smelter.m_queuedOre)}], {smelter.m_fuel:0.##} coal, out [{string.Join(", ", smelter.m_output)}]");
                break;
            case "set":
            case "sync":
                // Keys hold spaces, so the setting is everything after the command, split at '='.
                var setting = line.Substring(line.IndexOf(words[0]) + words[0].Length).Split('=', 2);
                // With no '=' the missing setting[1] throws IndexOutOfRangeException, which the
                // catch reports. The split limit of 2 keeps any later '=' in the value.
                var key = setting[0].Trim();
                // A null from Find becomes KeyNotFoundException, so a misspelt key reaches the
                // catch.
                var entry = plugin.Config.Find(key) ?? throw new KeyNotFoundException("no setting " + key);
                if (words[0] == "set")
                    entry.SetSerializedValue(setting[1].Trim());
                else
                    SynchronizationManager.ReceiveFromServer(plugin.Config, new Dictionary<string, string> { [key] = setting[1].Trim() });
                // The value is read back from the entry, so it shows what the entry holds after
                // the change.
                Console.WriteLine($"{key} = {entry.GetSerializedValue()}");
                break;
            default:
                Console.WriteLine($"Unknown command \"{line}\": add, hover, wait, set or sync.");
                break;
        }
    }
    catch (Exception error) when (error is KeyNotFoundException || error is IndexOutOfRangeException || error is FormatException || error is OverflowException)
    {
        // Only these four kinds, all raised by bad input above, are caught, so any other exception
        // ends the program.
        Console.WriteLine($"Can't use \"{line}\": {error.Message}");
    }
}
