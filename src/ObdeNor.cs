/*
 * Registers drink items from another assembly with the game's ObjectDB and ZNetScene at startup,
 * and adds a label line to item tooltips. Awake checks the kill switch, then applies each Harmony
 * patch class separately and logs a HookReport summary. Each registration postfix runs FunDrinks
 * inside ModSplit.Shell under the plugin GUID. Exceptions are logged as warnings rather than
 * rethrown, so a failure does not break the game's own initialisation.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using ZalneNexBalance;
using TelveTra;
using UnityEngine;

namespace ObdeNor
{
    // Drinks registration (ZalneNexTweaks ships the item definitions; this registers and labels them).
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake_DrinksReg
    {
        /// <summary>
        /// Returning false makes Harmony skip this patch class when the method cannot be found,
        /// instead of failing the whole patch run.
        /// </summary>
        static bool Prepare() { return AccessTools.Method(typeof(ObjectDB), "Awake") != null; }
        /// <summary>
        /// Low priority lets postfixes from other patches on Awake run before this one.
        /// </summary>
        [HarmonyPriority(Priority.Low)]
        static void Postfix(ObjectDB __instance)
        {
            try { ModSplit.Shell("zalnenex.drinks", DrinksPlugin.Log, __instance, delegate { FunDrinks.Apply(__instance); }); }
            catch (Exception ex) { DrinksPlugin.Log.LogWarning("Fun drinks could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    /// <summary>
    /// CopyOtherDB is hooked as well, so the drinks are applied after that path has run too.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDB_CopyOtherDB_DrinksReg
    {
        static bool Prepare() { return AccessTools.Method(typeof(ObjectDB), "CopyOtherDB") != null; }
        [HarmonyPriority(Priority.Low)]
        static void Postfix(ObjectDB __instance)
        {
            try { ModSplit.Shell("zalnenex.drinks", DrinksPlugin.Log, __instance, delegate { FunDrinks.Apply(__instance); }); }
            catch (Exception ex) { DrinksPlugin.Log.LogWarning("Fun drinks could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_DrinksReg
    {
        // The drinks register in ZNetScene at scene init (RegisterScene).
        static bool Prepare() { return AccessTools.Method(typeof(ZNetScene), "Awake") != null; }
        [HarmonyPriority(Priority.Low)]
        static void Postfix(ZNetScene __instance)
        {
            try
            {
                // Passes null where the ObjectDB hooks pass the database instance.
                ModSplit.Shell("zalnenex.drinks", DrinksPlugin.Log, null, delegate
                {
                    FunDrinks.RegisterScene(__instance);
                    // If ObjectDB already exists, it is re-applied now that the scene knows the
                    // drinks. If it is null, its own Awake postfix applies them later.
                    if (ObjectDB.instance != null) FunDrinks.Apply(ObjectDB.instance);
                });
            }
            catch (Exception ex) { DrinksPlugin.Log.LogWarning("Fun drinks could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    // Appends the drinks label to item tooltips.
    [HarmonyPatch]
    internal static class ItemData_GetTooltip_DrinksLabel
    {
        /// <summary>
        /// The tooltip target is resolved at runtime. A null result skips the patch, and
        /// TargetMethod returns the same method.
        /// </summary>
        static bool Prepare() { return ModSplit.TooltipMethod() != null; }
        static MethodBase TargetMethod() { return ModSplit.TooltipMethod(); }
        /// <summary>
        /// Runs last so the label is appended after other postfixes have changed the tooltip text.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        static void Postfix(ItemDrop.ItemData __0, bool __2, ref string __result)
        {
            // Harmony binds __0 and __2 to the patched method's first and third arguments by
            // position.
            ModSplit.LabelTooltip("zalnenex.drinks", __0, __2, ref __result);
        }
    }

    /// <summary>
    /// BepInEx will not load this plugin unless the tweaks plugin at or above the minimum version
    /// is present.
    /// </summary>
    [BepInDependency(TweaksGuid, TweaksMinVersion)]
    [BepInDependency("zalnenex.qualityoflife", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("odinplus.plugins.odinskingdom", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(GUID, NAME, VERSION)]
    public class DrinksPlugin : BaseUnityPlugin
    {
        public const string GUID = "zalnenex.drinks";
        public const string NAME = "ZalneNex Drinks";
        public const string VERSION = "1.1.6";
        internal const string TweaksGuid = "zalnenex.tweaks";
        internal const string TweaksMinVersion = "2.1.8";
        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            // When switched off, the component is disabled and the return skips all patching.
            if (Kill.Off(GUID, Logger))
            {
                enabled = false;
                return;
            }
            if (Kill.IsOff("zalnenex.qualityoflife")) Logger.LogWarning("zalnenex.qualityoflife is switched off in ZalneNexTweaks.disable.txt - ZalneNex Drinks still registers the drinks (placed ones keep loading), hidden from the build tools and recipes.");
            var harmony = new Harmony(GUID);
            var hooks = new HookReport(Logger, NAME);
            Register(harmony, hooks, typeof(ObjectDB_Awake_DrinksReg));
            Register(harmony, hooks, typeof(ObjectDB_CopyOtherDB_DrinksReg));
            Register(harmony, hooks, typeof(ZNetScene_Awake_DrinksReg));
            Register(harmony, hooks, typeof(ItemData_GetTooltip_DrinksLabel));
            hooks.Summary();
            Logger.LogInfo(NAME + " " + VERSION + " loaded: registers the ZalneNex fun drinks (code in ZalneNexTweaks; label line " + (ModSplit.WmatLoaded ? "from WhichModAddedThis" : "printed by this plugin") + ").");
        }

        private static void Register(Harmony h, HookReport hooks, Type patch)
        {
            // Each failure is caught per class, so one bad hook does not stop the rest from being
            // registered.
            try { hooks.Patch(h, patch); }
            catch (Exception ex) { hooks.Failed(patch, ex); }
        }
    }
}
