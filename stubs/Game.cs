// Stand-in for the game's own types: the furnaces, their items and the prefab registry, with only
// what the plug-in and the start call. Not the game; a furnace keeps its state in plain fields.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>An item prefab; its game object's name is the item's name.</summary>
public class ItemDrop : MonoBehaviour
{
}

public class Smelter : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public string m_name = "";
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public int m_maxOre;
    public int m_maxFuel;
    public float m_secPerProduct;
    public int m_fuelPerProduct;

    /// <summary>The ore waiting, the front one being smelted.</summary>
    public List<string> m_queuedOre = new List<string>();
    public float m_fuel;
    public float m_bakeTimer;
    /// <summary>The items that have come out.</summary>
    public List<string> m_output = new List<string>();

    /// <summary>Patched by the plug-in; the stand-in has nothing to set up here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    string GetQueuedOre() => m_queuedOre.Count > 0 ? m_queuedOre[0] : "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemConversion GetItemConversion(string itemName) => m_conversion.Find(conversion => conversion.m_from.gameObject.name == itemName);

    /// <summary>Takes the ore only when the furnace's own list has it and there is room.</summary>
    public bool OnAddOre(string ore)
    {
        if (!m_conversion.Exists(conversion => conversion.m_from.gameObject.name == ore) || m_queuedOre.Count >= m_maxOre) return false;
        m_queuedOre.Add(ore);
        return true;
    }

    public bool OnAddFuel()
    {
        if (m_fuel >= m_maxFuel) return false;
        m_fuel++;
        return true;
    }

    /// <summary>One second of smelting: coal burns while ore is in, and the front ore comes out once its time is up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSmelter()
    {
        var ore = GetQueuedOre();
        if (ore == "" || m_fuel <= 0f) return;
        m_fuel = Math.Max(0f, m_fuel - m_fuelPerProduct / m_secPerProduct);
        m_bakeTimer++;
        if (m_bakeTimer < m_secPerProduct) return;
        m_bakeTimer -= m_secPerProduct;
        m_queuedOre.RemoveAt(0);
        m_output.Add(GetItemConversion(ore).m_to.gameObject.name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverAddOre() => $"{m_name}: {m_queuedOre.Count}/{m_maxOre} ore, {m_secPerProduct:0.##} s each";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverAddFuel() => $"{m_name}: {m_fuel:0.#}/{m_maxFuel} coal, {m_fuelPerProduct} coal per ore";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverEmptyOre() => $"{m_name}: {(GetQueuedOre() + " ").TrimStart()}{m_bakeTimer:0.#}/{m_secPerProduct:0.##} s, {m_output.Count} out";
}

/// <summary>The game's registry of prefabs; waking it registers the items and the two furnaces.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    readonly Dictionary<string, GameObject> m_namedPrefabs = new Dictionary<string, GameObject>();

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name, out var prefab) ? prefab : null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        instance = this;
        foreach (var item in new[] { "CopperOre", "Copper", "TinOre", "Tin", "IronScrap", "Iron", "SilverOre", "Silver", "BlackMetalScrap", "BlackMetal", "FlametalOre", "Flametal", "Coal" })
            Register(item).AddComponent<ItemDrop>();
        Furnace("smelter", "$piece_smelter", 30f, 2, "CopperOre", "Copper", "TinOre", "Tin", "IronScrap", "Iron", "SilverOre", "Silver");
        Furnace("blastfurnace", "$piece_blastfurnace", 60f, 1, "BlackMetalScrap", "BlackMetal", "FlametalOre", "Flametal");
    }

    GameObject Register(string name) => m_namedPrefabs[name] = new GameObject(name, true);

    /// <summary>A furnace prefab holding 10 ore and 20 coal; fromTo lists each ore and what it becomes.</summary>
    void Furnace(string name, string pieceName, float secPerProduct, int fuelPerProduct, params string[] fromTo)
    {
        var smelter = Register(name).AddComponent<Smelter>();
        smelter.m_name = pieceName;
        smelter.m_secPerProduct = secPerProduct;
        smelter.m_fuelPerProduct = fuelPerProduct;
        smelter.m_maxOre = 10;
        smelter.m_maxFuel = 20;
        for (var i = 0; i < fromTo.Length; i += 2)
            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = GetPrefab(fromTo[i]).GetComponent<ItemDrop>(), m_to = GetPrefab(fromTo[i + 1]).GetComponent<ItemDrop>() });
    }
}
