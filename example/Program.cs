// The host's part: loads Core, BelriLia and ValteVia as BepInEx does, builds a small camp on the
// stand-in game, runs frames of 0.1 s and prints what the plug-ins did. Settings come from the
// .cfg files under BepInEx/config in the current folder.
using System;
using System.Linq;
using Dorvovik_Core;
using UnityEngine;
using ValteVia;
using static Kamp;

EklentileriYukle();

ItemDrop wood = Esya("Wood", "$item_wood"), coal = Esya("Coal", "$item_coal");
ItemDrop copperOre = Esya("CopperOre", "$item_copperore"), copper = Esya("Copper", "$item_copper");

// The values are printed after the zone has woken in Bolge, so they are the ones left once each
// component's Awake has run.
var spawnList = Bolge(("Greydwarf", 3, 0.5f), ("Greyling", 4, 0.8f), ("Neck", 2, 0.3f));
foreach (var s in spawnList.m_spawners) Console.WriteLine($"Spawner {s.m_prefab.name}: cap {s.m_maxSpawned}, chance {s.m_spawnChance:0.###}");

var player = new GameObject("Player").AddComponent<Player>();
var smelter = Firin("smelter", 0f, coal, copperOre, copper);
// The kiln gets no fuel item, and a smelter without one works its queue without checking or
// spending fuel.
var kiln = Firin("charcoal_kiln", 6f, null, wood, coal);
var fire = Yapi<Fireplace>("fire_pit", -6f, 0f);
fire.m_fuelItem = wood;

var chests = new[]
{
    Sandik("chest_wood", 4f, 8f, 1, (wood, 120)),
    Sandik("chest_mixed", 10f, 8f, 0, (coal, 20), (copperOre, 30)),
    Sandik("chest_bars", 25f, 8f, 3),
    Sandik("chest_far", 90f, 8f, 0, (wood, 100), (coal, 100)),
};

// Fifty frames of 0.1 s make 5 s, more than the 3 s that Firin sets for each product once a queue
// and enough fuel are present.
Oynat(50);
Console.WriteLine(smelter.OnHoverAddOre());
Console.WriteLine(smelter.OnHoverAddFuel());
Console.WriteLine(fire.GetHoverText());
player.m_hovering = smelter.gameObject;
// The key is down only during the next frame, so each press is followed by exactly one frame.
Engine.PressKey(AutoSmeltersPlugin.AcKapatTusu.Value);
Oynat(1);
Console.WriteLine(smelter.OnHoverAddOre());
Engine.PressKey(AutoSmeltersPlugin.AcKapatTusu.Value);
Oynat(1);
Engine.PressKey(CorePlugin.PencereTusu);
Oynat(1);
// DrawnLines is cleared before each frame's OnGUI, so it holds only what the open window drew in
// the last frame.
Console.WriteLine(string.Join(Environment.NewLine, Engine.DrawnLines));
Engine.PressKey(CorePlugin.PencereTusu);
Oynat(150);

foreach (var chest in chests)
{
    Console.WriteLine($"{chest.name}: " + string.Join(", ", chest.GetInventory().GetAllItems().Select(i => $"{i.m_stack} {i.m_dropPrefab.name}")));
}
// The item prefabs from Esya stay inactive and are skipped by the search, so only dropped items
// are listed.
Console.WriteLine("On the ground: " + string.Join(", ", UnityEngine.Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None).Select(d => $"{d.m_itemData.m_stack} {d.name}")));
foreach (var station in new MonoBehaviour[] { smelter, kiln, fire })
{
    ZDO zdo = station.GetComponent<ZNetView>().GetZDO();
    // A key that was never set reads as 0; the fire pit's own code never writes "queued".
    Console.WriteLine($"{station.name}: fuel {zdo.GetFloat("fuel")}, queued {zdo.GetInt("queued")}");
}

static void Oynat(int kareler)
{
    for (int i = 0; i < kareler; i++) Engine.RunFrame(0.1f);
}
