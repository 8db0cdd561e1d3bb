// Does the host's part at start-up on the stand-ins: BepInEx starts the plugin, the game wakes
// its ObjectDB, a copy of it and the ZNetScene; then it prints what the plugin registered.
using System;
using System.IO;
using BepInEx;
using ObdeNor;
using UnityEngine;

internal static class Program
{
    private static void Main(string[] args)
    {
        // ZalneNexTweaks.disable.txt is read from this folder.
        Paths.ConfigPath = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
        new GameObject("BepInEx_Manager").AddComponent<DrinksPlugin>();

        ObjectDB db = new GameObject("_GameMain").AddComponent<ObjectDB>();
        ItemDrop mead = new GameObject("MeadHealthMinor").AddComponent<ItemDrop>();
        mead.m_itemData.m_shared.m_name = "Minor healing mead";
        mead.m_itemData.m_shared.m_description = "Tastes of honey; heals a little.";
        db.m_items.Add(mead.gameObject);
        ObjectDB copy = new GameObject("_GameMain (copy)").AddComponent<ObjectDB>();
        copy.CopyOtherDB(db);
        ZNetScene scene = new GameObject("_NetScene").AddComponent<ZNetScene>();

        foreach (GameObject item in copy.m_items)
        {
            ItemDrop drop = item.GetComponent<ItemDrop>();
            bool recipe = copy.m_recipes.Exists(r => r.m_item == drop);
            Console.WriteLine("item " + item.name + (recipe ? " (recipe)" : " (no recipe)") + ":");
            Console.WriteLine("  " + ItemDrop.ItemData.GetTooltip(drop.m_itemData, 1, false).Replace("\n", "\n  "));
        }
        Console.WriteLine("scene prefabs: " + string.Join(", ", scene.m_prefabs.ConvertAll(p => p.name)));
    }
}
