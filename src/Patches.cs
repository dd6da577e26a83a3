/*
 * Hooks the game's smelter so a blast furnace takes the regular furnace's ores and smelts them
 * faster. When the scene loads the rates are logged, each smelter's Awake gives blast furnaces the
 * settings, and a failed conversion lookup on a blast furnace falls back to the regular furnace's
 * conversion. The hover texts and the smelting update then read the time and coal per ore through
 * Furnaces instead of the fields, so only a ticked ore queued in a blast furnace gets the faster
 * rates.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace CysaLia.BlastFurnace
{
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    static class ZNetScene_Awake
    {
        static void Postfix() => Furnaces.LogRates();
    }

    [HarmonyPatch(typeof(Smelter), "Awake")]
    static class Smelter_Awake
    {
        static void Postfix(Smelter __instance)
        {
            if (Furnaces.IsBlastFurnace(__instance))
                Furnaces.Apply(__instance);
        }
    }

    [HarmonyPatch(typeof(Smelter), "GetItemConversion")]
    static class Smelter_GetItemConversion
    {
        static void Postfix(Smelter __instance, string itemName, ref Smelter.ItemConversion __result)
        {
            if (__result == null && Furnaces.IsBlastFurnace(__instance))
                __result = Furnaces.RegularConversion(itemName);
        }
    }

    [HarmonyPatch]
    static class Smelter_Hover
    {
        static IEnumerable<MethodBase> TargetMethods() => new[] { "OnHoverAddOre", "OnHoverAddFuel", "OnHoverEmptyOre" }
            .Select(name => AccessTools.Method(typeof(Smelter), name)).Where(method => method != null);

        static Smelter swapped;
        static float savedSecs;
        static int savedCoal;

        /// <summary>
        /// Overwrites the furnace's fields just for the hover call so its text shows the fast time
        /// and coal; the finalizer puts them back even if the method throws. The swapped check
        /// keeps a nested hover from saving the already changed values.
        /// </summary>
        [HarmonyPriority(Priority.VeryHigh)]
        static void Prefix(Smelter __instance)
        {
            if (swapped != null || !Furnaces.IsFast(__instance)) return;
            swapped = __instance;
            savedSecs = __instance.m_secPerProduct;
            savedCoal = __instance.m_fuelPerProduct;
            __instance.m_secPerProduct = Furnaces.SecPerProduct(__instance);
            // The coal field is an int, so the scaled value is rounded: 1 coal at a 0.5 setting
            // gives 0.5, which Mathf.RoundToInt rounds to 0.
            __instance.m_fuelPerProduct = Mathf.RoundToInt(Furnaces.CoalPerOre(__instance));
        }
        static void Finalizer()
        {
            if (swapped == null) return;
            // Unity's bool check is false for a destroyed object, so its fields aren't written,
            // but swapped is still cleared.
            if (swapped)
            {
                swapped.m_secPerProduct = savedSecs;
                swapped.m_fuelPerProduct = savedCoal;
            }
            swapped = null;
        }
    }

    [HarmonyPatch(typeof(Smelter), "UpdateSmelter")]
    static class Smelter_UpdateSmelter
    {
        static readonly FieldInfo SecField = AccessTools.Field(typeof(Smelter), nameof(Smelter.m_secPerProduct));
        static readonly FieldInfo FuelField = AccessTools.Field(typeof(Smelter), nameof(Smelter.m_fuelPerProduct));
        static readonly MethodInfo SecCall = AccessTools.Method(typeof(Furnaces), nameof(Furnaces.SecPerProduct));
        static readonly MethodInfo CoalCall = AccessTools.Method(typeof(Furnaces), nameof(Furnaces.CoalPerOre));

        /// <summary>
        /// Each ldfld of the time or coal field becomes a call to the Furnaces method of that name,
        /// which takes the Smelter that ldfld would have read from the stack, so the stack stays
        /// the same. Cloning keeps the instruction's labels and blocks.
        /// </summary>
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var original = instructions.ToList();
            var edited = new List<CodeInstruction>(original);
            var secs = 0;
            var fuel = 0;
            for (var i = 0; i < edited.Count; i++)
            {
                if (edited[i].opcode != OpCodes.Ldfld) continue;
                var field = edited[i].operand as FieldInfo;
                var replacement = field == SecField ? SecCall : field == FuelField ? CoalCall : null;
                if (replacement == null) continue;
                var read = edited[i].Clone();
                read.opcode = OpCodes.Call;
                read.operand = replacement;
                edited[i] = read;
                if (replacement == SecCall) secs++; else fuel++;
            }
            // Any count other than three time reads and one coal read returns the method
            // unchanged.
            if (secs != 3 || fuel != 1)
            {
                Plugin.Log.LogWarning($"Smelter.UpdateSmelter reads the smelting time {secs} times and the coal {fuel} times instead of " +
                    "3 and 1 (the game changed); the regular furnace's ores smelt at the blast furnace's own speed.");
                return original;
            }
            return edited;
        }
    }
}
