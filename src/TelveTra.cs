/*
 * Registers the fun drinks in the game's item and prefab databases and adds a label line to item
 * tooltips, as a BepInEx plugin. DrinksPlugin.Awake checks two switch-off conditions, then applies
 * each Harmony patch class on its own, so one failed hook is reported without stopping the rest.
 * The three registration postfixes all go through ModSplit.Shell under this plugin's GUID, passing
 * the work to TelveTra.FunDrinks as a lambda. Any exception they throw is caught and logged as a
 * warning.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using ZalneNexBalance;
using HarmonyLib;
using UnityEngine;

namespace ObdeNor
{
    // ZalneNex Drinks - the plugin for the FUN drinks.
    //
    // The drinks' prefab tables (FunDrinks) live in ZalneNexTweaks, which every
    // Drinks install requires. This plugin hooks ObjectDB / ZNetScene start-up
    // and hands registration to ModSplit's shells, and adds the label line to
    // item tooltips.

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake_DrinksReg
    {
        /// <summary>
        /// A false result makes Harmony skip this patch class, so a missing method leaves the hook
        /// unapplied instead of failing.
        /// </summary>
        private static bool Prepare()
        { return AccessTools.Method(typeof(ObjectDB), "Awake") != null; }

        /// <summary>
        /// Low priority runs this postfix after higher-priority postfixes on the same method.
        /// </summary>
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ObjectDB __instance)
        {
            var db = __instance;
            try
            {
                ModSplit.Shell("zalnenex.drinks", DrinksPlugin.Log, db, () =>
                    TelveTra.FunDrinks.Apply(db));
            }
            catch (Exception e)
            { DrinksPlugin.Log.LogWarning("Fun drinks could not be registered (ZalneNexTweaks will): " + e); }
        }
    }

    /// <summary>
    /// A database filled by copying gets the same registration as one built in Awake.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDB_CopyOtherDB_DrinksReg
    {
        private static bool Prepare()
        { return AccessTools.Method(typeof(ObjectDB), "CopyOtherDB") != null; }

        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ObjectDB __instance)
        {
            var db = __instance;
            try
            {
                ModSplit.Shell("zalnenex.drinks", DrinksPlugin.Log, db, () =>
                    TelveTra.FunDrinks.Apply(db));
            }
            catch (Exception e)
            { DrinksPlugin.Log.LogWarning("Fun drinks could not be registered (ZalneNexTweaks will): " + e); }
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_DrinksReg
    {
        private static bool Prepare()
        { return AccessTools.Method(typeof(ZNetScene), "Awake") != null; }

        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ZNetScene __instance)
        {
            var scene = __instance;
            try
            {
                // No database is passed here; the scene's prefabs are registered first inside the
                // lambda.
                ModSplit.Shell("zalnenex.drinks", DrinksPlugin.Log, (ObjectDB)null, () =>
                {
                    TelveTra.FunDrinks.RegisterScene(scene);
                    // Covers the case where ObjectDB woke before the scene, so its earlier Apply
                    // still gets the scene's prefabs.
                    if (ObjectDB.instance != null)
                    { TelveTra.FunDrinks.Apply(ObjectDB.instance); }
                });
            }
            catch (Exception e)
            { DrinksPlugin.Log.LogWarning("Fun drinks could not be registered (ZalneNexTweaks will): " + e); }
        }
    }

    // The label line - ModSplit's shared (ItemData, bool, ref string) shape.
    [HarmonyPatch]
    internal static class ItemData_GetTooltip_DrinksLabel
    {
        /// <summary>
        /// Prepare and TargetMethod share one lookup, so the patch is skipped when no tooltip
        /// method is found.
        /// </summary>
        private static bool Prepare()
        { return ModSplit.TooltipMethod() != null; }

        private static System.Reflection.MethodBase TargetMethod()
        { return ModSplit.TooltipMethod(); }

        /// <summary>
        /// Last priority lets this postfix see the tooltip text the other postfixes built.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(ItemDrop.ItemData __0, bool __2, ref string __result)
        { ModSplit.LabelTooltip("zalnenex.drinks", __0, __2, ref __result); }
    }

    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency(TweaksGuid, TweaksMinVersion)]
    // The gate is Quality-of-Life: with it switched off, Drinks stands down too.
    [BepInDependency("zalnenex.qualityoflife", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("odinplus.plugins.odinskingdom", BepInDependency.DependencyFlags.SoftDependency)]
    public class DrinksPlugin : BaseUnityPlugin
    {
        public const string GUID = "zalnenex.drinks";
        public const string NAME = "ZalneNex Drinks";
        public const string VERSION = "1.0.3";

        internal const string TweaksGuid = "zalnenex.tweaks";
        internal const string TweaksMinVersion = "2.0.3";

        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;

            // Checked before any Harmony instance exists, so a switched-off plugin applies no
            // patches at all.
            if (Kill.Off(GUID, Logger)) { enabled = false; return; }

            // Quality-of-Life being switched off also disables this plugin, even though that
            // dependency is soft.
            if (Kill.IsOff("zalnenex.qualityoflife"))
            {
                Logger.LogWarning("zalnenex.qualityoflife is switched off in ZalneNexTweaks.disable.txt - "
                    + "ZalneNex Drinks stands down with it (no drinks registered).");
                enabled = false;
                return;
            }

            var harmony = new Harmony(GUID);
                var hooks = new HookReport(Logger, NAME);

            Register(harmony, hooks, typeof(ObjectDB_Awake_DrinksReg));
            Register(harmony, hooks, typeof(ObjectDB_CopyOtherDB_DrinksReg));
            Register(harmony, hooks, typeof(ZNetScene_Awake_DrinksReg));
            Register(harmony, hooks, typeof(ItemData_GetTooltip_DrinksLabel));
            // Runs after all four attempts, so it covers successes and failures alike.
            hooks.Summary();

            // The log names where the label line comes from, depending on ModSplit.WmatLoaded.
            Logger.LogInfo(NAME + " " + VERSION + " loaded: registers the ZalneNex fun drinks "
                + "(code in ZalneNexTweaks; label line " + (ModSplit.WmatLoaded
                    ? "from WhichModAddedThis" : "printed by this plugin") + ").");
        }

        private static void Register(Harmony h, HookReport hooks, Type patch)
        {
            // A failed patch is handed to the report and swallowed, letting the caller continue
            // with the next class.
            try { hooks.Patch(h, patch); }
            catch (Exception e) { hooks.Failed(patch, e); }
        }
    }
}
