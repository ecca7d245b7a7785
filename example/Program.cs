// The host's part: loads Core, BelriLia and ValteVia as BepInEx does, builds a small camp on the
// stand-in game, runs frames of 0.1 s and prints what the plug-ins did. Settings come from the
// .cfg files under BepInEx/config in the current folder.
using System;
using System.Linq;
using BelriLia;
using Dorvovik_Core;
using UnityEngine;
using ValteVia;

var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<CorePlugin>();
manager.AddComponent<LessGreydwarfsPlugin>();
manager.AddComponent<AutoSmeltersPlugin>();

ItemDrop wood = Esya("Wood", "$item_wood"), coal = Esya("Coal", "$item_coal");
ItemDrop copperOre = Esya("CopperOre", "$item_copperore"), copper = Esya("Copper", "$item_copper");

var zone = new GameObject("Zone");
zone.SetActive(false);
var spawnList = new SpawnSystemList();
foreach (var (creature, cap, chance) in new[] { ("Greydwarf", 3, 0.5f), ("Greyling", 4, 0.8f), ("Neck", 2, 0.3f) })
{
    spawnList.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = new GameObject(creature), m_maxSpawned = cap, m_spawnChance = chance });
}
zone.AddComponent<SpawnSystem>().m_spawnLists.Add(spawnList);
zone.SetActive(true);
foreach (var s in spawnList.m_spawners) Console.WriteLine($"Spawner {s.m_prefab.name}: cap {s.m_maxSpawned}, chance {s.m_spawnChance:0.###}");

var player = new GameObject("Player").AddComponent<Player>();
var smelter = Yapi<Smelter>("smelter", 0f, 0f);
smelter.m_fuelItem = coal;
smelter.m_secPerProduct = 3f;
smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = copperOre, m_to = copper });
var kiln = Yapi<Smelter>("charcoal_kiln", 6f, 0f);
kiln.m_secPerProduct = 3f;
kiln.m_conversion.Add(new Smelter.ItemConversion { m_from = wood, m_to = coal });
var fire = Yapi<Fireplace>("fire_pit", -6f, 0f);
fire.m_fuelItem = wood;

var chests = new[]
{
    Sandik("chest_wood", 4f, 1, (wood, 120)),
    Sandik("chest_mixed", 10f, 0, (coal, 20), (copperOre, 30)),
    Sandik("chest_bars", 25f, 3),
    Sandik("chest_far", 90f, 0, (wood, 100), (coal, 100)),
};

Oynat(50);
Console.WriteLine(smelter.OnHoverAddOre());
Console.WriteLine(smelter.OnHoverAddFuel());
Console.WriteLine(fire.GetHoverText());
player.m_hovering = smelter.gameObject;
Engine.PressKey(AutoSmeltersPlugin.AcKapatTusu.Value);
Oynat(1);
Console.WriteLine(smelter.OnHoverAddOre());
Engine.PressKey(AutoSmeltersPlugin.AcKapatTusu.Value);
Oynat(1);
Engine.PressKey(CorePlugin.PencereTusu);
Oynat(1);
Console.WriteLine(string.Join(Environment.NewLine, Engine.DrawnLines));
Engine.PressKey(CorePlugin.PencereTusu);
Oynat(150);

foreach (var chest in chests)
{
    Console.WriteLine($"{chest.name}: " + string.Join(", ", chest.GetInventory().GetAllItems().Select(i => $"{i.m_stack} {i.m_dropPrefab.name}")));
}
Console.WriteLine("On the ground: " + string.Join(", ", UnityEngine.Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None).Select(d => $"{d.m_itemData.m_stack} {d.name}")));
foreach (var station in new MonoBehaviour[] { smelter, kiln, fire })
{
    ZDO zdo = station.GetComponent<ZNetView>().GetZDO();
    Console.WriteLine($"{station.name}: fuel {zdo.GetFloat("fuel")}, queued {zdo.GetInt("queued")}");
}

static void Oynat(int kareler)
{
    for (int i = 0; i < kareler; i++) Engine.RunFrame(0.1f);
}

static ItemDrop Esya(string name, string token)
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

static T Yapi<T>(string name, float x, float z) where T : MonoBehaviour, new()
{
    var go = new GameObject(name);
    go.transform.position = new Vector3(x, 0f, z);
    go.AddComponent<ZNetView>();
    return go.AddComponent<T>();
}

// Chest numbers are world data that a saved world holds on the chest's ZDO.
static Container Sandik(string name, float x, int no, params (ItemDrop esya, int adet)[] icerik)
{
    var chest = Yapi<Container>(name, x, 8f);
    chest.GetComponent<ZNetView>().GetZDO().Set("Dorvovik_SandikNo", no);
    foreach (var (esya, adet) in icerik)
    {
        var item = esya.m_itemData.Clone();
        item.m_stack = adet;
        chest.GetInventory().AddItem(item);
    }
    return chest;
}
