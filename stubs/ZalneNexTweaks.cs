// Small working replacement for the companion mod ZalneNexTweaks, which cannot be had here: its
// disable list, hook report, shared shells and the fun drinks' table, with only the members that
// ZalneNex Drinks calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using ZalneNexBalance;

namespace ZalneNexBalance
{
    public static class Kill
    {
        private const string FileName = "ZalneNexTweaks.disable.txt";

        // Read on each call, so an edit of the file takes effect at once.
        public static bool IsOff(string guid)
        {
            string path = Path.Combine(Paths.ConfigPath, FileName);
            return File.Exists(path) && File.ReadAllLines(path).Any(line => line.Trim() == guid);
        }

        public static bool Off(string guid, ManualLogSource log)
        {
            if (!IsOff(guid)) return false;
            log.LogWarning(guid + " is switched off in " + FileName + ".");
            return true;
        }
    }

    public class HookReport
    {
        private readonly ManualLogSource log;
        private readonly string name;
        private int applied, skipped, failed;

        public HookReport(ManualLogSource log, string name)
        {
            this.log = log;
            this.name = name;
        }

        // An exception goes on to the caller, which reports it through Failed.
        public void Patch(Harmony h, Type patch)
        {
            List<MethodInfo> patched = h.CreateClassProcessor(patch).Patch();
            // Nothing patched means the class's Prepare returned false.
            if (patched != null && patched.Count > 0) applied++;
            else skipped++;
        }

        public void Failed(Type patch, Exception ex)
        {
            failed++;
            log.LogError("Hook " + patch.Name + " failed: " + ex.Message);
        }

        public void Summary()
        {
            log.LogInfo(name + " hooks: " + applied + " applied, " + skipped + " skipped, " + failed + " failed.");
        }
    }

    public static class ModSplit
    {
        // Which plugin added an item, and its label: keyed by the item's shared data, which its
        // copies share.
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, KeyValuePair<string, string>> Credits =
            new Dictionary<ItemDrop.ItemData.SharedData, KeyValuePair<string, string>>();

        // WhichModAddedThis prints the line itself when it is loaded.
        public static bool WmatLoaded
        {
            get { return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "WhichModAddedThis"); }
        }

        // Runs body and credits to guid each item that it adds to db; exceptions go to the caller.
        public static void Shell(string guid, ManualLogSource log, ObjectDB db, Action body)
        {
            var before = db == null ? null : new HashSet<GameObject>(db.m_items);
            body();
            if (db == null) return;
            foreach (GameObject item in db.m_items.Where(item => !before.Contains(item)))
                Credits[item.GetComponent<ItemDrop>().m_itemData.m_shared] = new KeyValuePair<string, string>(guid, log.SourceName);
        }

        // The GetTooltip whose parameters begin (ItemData, int, bool), as the label postfix binds them.
        public static MethodInfo TooltipMethod()
        {
            return typeof(ItemDrop.ItemData).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "GetTooltip" && m.ReturnType == typeof(string)
                    && m.GetParameters().Select(p => p.ParameterType).Take(3)
                        .SequenceEqual(new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool) }));
        }

        public static void LabelTooltip(string guid, ItemDrop.ItemData item, bool crafting, ref string result)
        {
            KeyValuePair<string, string> credit;
            // The assembly scan comes last, so an uncredited item's tooltip costs one look-up.
            if (Credits.TryGetValue(item.m_shared, out credit) && credit.Key == guid && !WmatLoaded)
                result += "\n" + credit.Value;
        }
    }
}

namespace TelveTra
{
    public static class FunDrinks
    {
        // Prefab name, display name, description.
        private static readonly string[][] Table =
        {
            new[] { "ZN_FizzyCloudberry", "Fizzy cloudberry", "Sparkling and sweet; it tickles the nose." },
            new[] { "ZN_SmokyStout", "Smoky stout", "Dark, thick and faintly of the fire it brewed by." },
            new[] { "ZN_GiggleGrog", "Giggle grog", "Nobody knows what is in it. Everybody laughs." },
        };

        private static List<GameObject> prefabs;

        // One prefab a drink, made once, so ObjectDB and ZNetScene hold the same objects.
        private static List<GameObject> Prefabs
        {
            get
            {
                if (prefabs != null) return prefabs;
                prefabs = new List<GameObject>();
                foreach (string[] row in Table)
                {
                    ItemDrop drop = new GameObject(row[0]).AddComponent<ItemDrop>();
                    drop.m_itemData.m_shared.m_name = row[1];
                    drop.m_itemData.m_shared.m_description = row[2];
                    prefabs.Add(drop.gameObject);
                }
                return prefabs;
            }
        }

        // With Quality-of-Life switched off the drinks still register, hidden from the recipes.
        public static void Apply(ObjectDB db)
        {
            bool recipes = !Kill.IsOff("zalnenex.qualityoflife");
            foreach (GameObject prefab in Prefabs)
            {
                if (db.GetItemPrefab(prefab.name) == null) db.m_items.Add(prefab);
                ItemDrop drop = prefab.GetComponent<ItemDrop>();
                if (recipes && !db.m_recipes.Any(r => r.m_item == drop))
                    db.m_recipes.Add(new Recipe { name = "Recipe_" + prefab.name, m_item = drop });
            }
        }

        // Placed drinks keep loading only while the scene knows their prefabs.
        public static void RegisterScene(ZNetScene scene)
        {
            foreach (GameObject prefab in Prefabs)
                if (scene.GetPrefab(prefab.name) == null) scene.m_prefabs.Add(prefab);
        }
    }
}
