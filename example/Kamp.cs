using System.Linq;
using BelriLia;
using Dorvovik_Core;
using UnityEngine;
using ValteVia;

/// <summary>
/// The host's part, shared by the example and the tests: it loads the plug-ins as BepInEx does and
/// builds camp pieces from the stand-in game's types.
/// </summary>
public static class Kamp
{
    /// <summary>
    /// Adds Core first, then the two plug-ins, to one manager object; each Awake binds its settings.
    /// </summary>
    public static void EklentileriYukle()
    {
        var manager = new GameObject("BepInEx_Manager");
        manager.AddComponent<CorePlugin>();
        manager.AddComponent<LessGreydwarfsPlugin>();
        manager.AddComponent<AutoSmeltersPlugin>();
    }

    /// <summary>
    /// An item prefab with its name token, registered in ObjectDB and ZNetScene.
    /// </summary>
    public static ItemDrop Esya(string name, string token)
    {
        var prefab = new GameObject(name);
        prefab.SetActive(false);
        var drop = prefab.AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = token;
        drop.m_itemData.m_shared.m_maxStackSize = 50;
        drop.m_itemData.m_dropPrefab = prefab;
        ObjectDB.instance.m_items.Add(prefab);
        ZNetScene.instance.m_prefabs.Add(prefab);
        return drop;
    }

    /// <summary>
    /// A zone whose spawn list holds the given creatures; the zone wakes once the list is set.
    /// </summary>
    public static SpawnSystemList Bolge(params (string yaratik, int sinir, float sans)[] spawnerlar)
    {
        var zone = new GameObject("Zone");
        zone.SetActive(false);
        var liste = new SpawnSystemList();
        liste.m_spawners.AddRange(spawnerlar.Select(s => new SpawnSystem.SpawnData { m_prefab = new GameObject(s.yaratik), m_maxSpawned = s.sinir, m_spawnChance = s.sans }));
        zone.AddComponent<SpawnSystem>().m_spawnLists.Add(liste);
        zone.SetActive(true);
        return liste;
    }

    /// <summary>
    /// A building with its ZNetView at (x, 0, z).
    /// </summary>
    public static T Yapi<T>(string name, float x, float z) where T : MonoBehaviour, new()
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, 0f, z);
        go.AddComponent<ZNetView>();
        return go.AddComponent<T>();
    }

    /// <summary>
    /// A smelter, or a kiln when it has no fuel item, making one item from another.
    /// </summary>
    public static Smelter Firin(string name, float x, ItemDrop yakit, ItemDrop girdi, ItemDrop cikti)
    {
        var firin = Yapi<Smelter>(name, x, 0f);
        firin.m_fuelItem = yakit;
        firin.m_secPerProduct = 3f;
        firin.m_conversion.Add(new Smelter.ItemConversion { m_from = girdi, m_to = cikti });
        return firin;
    }

    /// <summary>
    /// A chest holding the given items. Chest numbers are world data that nothing in this project
    /// writes, so it sets them on the chest's ZDO as a saved world holds them.
    /// </summary>
    public static Container Sandik(string name, float x, float z, int no, params (ItemDrop esya, int adet)[] icerik)
    {
        var chest = Yapi<Container>(name, x, z);
        chest.GetComponent<ZNetView>().GetZDO().Set("Dorvovik_SandikNo", no);
        foreach (var (esya, adet) in icerik)
        {
            var item = esya.m_itemData.Clone();
            item.m_stack = adet;
            chest.GetInventory().AddItem(item);
        }
        return chest;
    }
}
