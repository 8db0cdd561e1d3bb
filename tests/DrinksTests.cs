/*
 * Tests the drinks plugin against the game classes by waking new ObjectDB, ZNetScene and ItemDrop
 * objects and checking the drinks, recipes and tooltips that the plugin's patches leave on them. A
 * disable file names a plugin GUID for the length of one test body and is deleted afterwards, so
 * later tests see every plugin enabled. Logging is checked by redirecting Console.Out, where the
 * stub logger writes.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using ObdeNor;
using UnityEngine;
using Xunit;

// Harmony patches are process-wide: the enabled plugin starts once, in the static constructor, and
// the tests, all in this class, run one after the other.
public class DrinksTests
{
    private static readonly string DisableFile;

    static DrinksTests()
    {
        // A new GUID-named temp folder means no disable file exists when the plugin starts.
        Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        DisableFile = Path.Combine(Paths.ConfigPath, "ZalneNexTweaks.disable.txt");
        new GameObject("BepInEx_Manager").AddComponent<DrinksPlugin>();
    }

    /// <summary>
    /// The tests expect the drinks to be registered by the time this returns.
    /// </summary>
    private static ObjectDB WakeObjectDB() { return new GameObject("_GameMain").AddComponent<ObjectDB>(); }

    private static string Tooltip(GameObject item)
    {
        return ItemDrop.ItemData.GetTooltip(item.GetComponent<ItemDrop>().m_itemData, 1, false);
    }

    private static void WithDisabled(string guid, Action body)
    {
        // Writing replaces any earlier content, and the finally deletes the file even when an
        // assertion in body fails.
        File.WriteAllText(DisableFile, guid + "\n");
        try { body(); }
        finally { File.Delete(DisableFile); }
    }

    [Fact]
    public void ObjectDBWokenAfterStartHoldsEachDrinkOnceWithRecipe()
    {
        ObjectDB db = WakeObjectDB();
        Assert.NotEmpty(db.m_items);
        // If the distinct name count equals the item count, no drink was added twice.
        Assert.Equal(db.m_items.Count, db.m_items.Select(i => i.name).Distinct().Count());
        Assert.All(db.m_items, i => Assert.Single(db.m_recipes, r => r.m_item == i.GetComponent<ItemDrop>()));
    }

    [Fact]
    public void CopyOfADatabaseWithoutDrinksGetsThem()
    {
        ObjectDB source = WakeObjectDB();
        int drinks = source.m_items.Count;
        // Emptying the source means the copy only holds drinks if the patch adds them after
        // CopyOtherDB.
        source.m_items.Clear();
        source.m_recipes.Clear();
        ObjectDB copy = WakeObjectDB();
        copy.CopyOtherDB(source);
        Assert.Equal(drinks, copy.m_items.Count);
        Assert.Equal(drinks, copy.m_recipes.Count);
    }

    [Fact]
    public void SceneHoldsTheSamePrefabsAndObjectDBKeepsThemOnce()
    {
        ObjectDB db = WakeObjectDB();
        var drinks = db.m_items.ToList();
        // The scene applies the drinks to ObjectDB.instance again.
        ZNetScene scene = new GameObject("_NetScene").AddComponent<ZNetScene>();
        // Equal lists mean the same prefabs in the same order, and db still holds each drink once.
        Assert.Equal(drinks, scene.m_prefabs);
        Assert.Equal(drinks, db.m_items);
    }

    [Fact]
    public void DrinkTooltipEndsWithLabelAndOrdinaryItemsStayAsTheyAre()
    {
        ObjectDB source = WakeObjectDB();
        ItemDrop mead = new GameObject("MeadHealthMinor").AddComponent<ItemDrop>();
        mead.m_itemData.m_shared.m_description = "Tastes of honey.";
        source.m_items.Add(mead.gameObject);
        // The copy's registration adds no drink, so it credits nothing, the mead least of all.
        WakeObjectDB().CopyOtherDB(source);
        // Index 0 is a drink registered at wake, because the mead was appended after it.
        Assert.EndsWith("\nZalneNex Drinks", Tooltip(source.m_items[0]));
        Assert.Equal("Tastes of honey.", Tooltip(mead.gameObject));
    }

    [Fact]
    public void SwitchedOffPluginIsDisabledAndPatchesNothing()
    {
        // Counts postfixes on every patched method in the process, so any patch added by a
        // disabled plugin would change the total.
        Func<int> postfixes = () => Harmony.GetAllPatchedMethods().Sum(m => Harmony.GetPatchInfo(m).Postfixes.Count);
        int before = postfixes();
        WithDisabled(DrinksPlugin.GUID, () =>
            Assert.False(new GameObject("BepInEx_Manager").AddComponent<DrinksPlugin>().enabled));
        Assert.Equal(before, postfixes());
    }

    [Fact]
    public void QualityOfLifeOffKeepsTheDrinksWithoutRecipes()
    {
        // With the companion's GUID disabled, the drinks are still registered but no recipes are
        // made.
        WithDisabled("zalnenex.qualityoflife", () =>
        {
            ObjectDB db = WakeObjectDB();
            Assert.NotEmpty(db.m_items);
            Assert.Empty(db.m_recipes);
        });
    }

    [Fact]
    public void FailedRegistrationIsLoggedAndNotThrownOutOfAwake()
    {
        ObjectDB db = WakeObjectDB();
        // A null list makes the registration in this second Awake call fail.
        db.m_items = null;
        TextWriter console = Console.Out;
        var log = new StringWriter();
        // The finally restores the console even if Awake throws.
        Console.SetOut(log);
        try { db.Awake(); }
        finally { Console.SetOut(console); }
        Assert.Contains("[Warning: ZalneNex Drinks] Fun drinks could not be registered", log.ToString());
    }
}
