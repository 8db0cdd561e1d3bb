// Plain stand-in for the game, which is not rebuilt here: the item database, the network scene,
// items and recipes, with only the members that the plugin and its companion use.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

// The patched methods are never inlined: Mono inlines small methods, and an inlined call never
// reaches a Harmony patch.
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
    }

    public GameObject GetItemPrefab(string name) { return m_items.Find(item => item.name == name); }
}

public class ZNetScene : MonoBehaviour
{
    public List<GameObject> m_prefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() { }

    public GameObject GetPrefab(string name) { return m_prefabs.Find(prefab => prefab.name == name); }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public string m_name;
            public string m_description;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting) { return item.m_shared.m_description; }
    }
}

public class Recipe : Object
{
    public ItemDrop m_item;
}
