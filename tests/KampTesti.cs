/*
 * Shared base for every plug-in test: the static constructor loads the plug-ins once with config
 * files in a temporary folder and creates the item prefabs and player, each instance sends console
 * output to its own writer, and Dispose clears buildings and restores config values. Tests run one
 * at a time because this state is static.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BelriLia;
using UnityEngine;
using ValteVia;
using Xunit;
using static Kamp;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the plug-ins once, as the example does, with the .cfg files in a temporary folder; the
/// ValteVia file already holds FirinMenzili = 20. Each test's buildings are removed after it.
/// </summary>
public abstract class KampTesti : IDisposable
{
    protected static readonly ItemDrop Wood, Coal, CopperOre, Copper;
    protected static readonly Player Oyuncu;
    protected readonly StringWriter Mesajlar = new StringWriter();

    static KampTesti()
    {
        // The config path must be set and the ValteVia file written before EklentileriYukle, so
        // the plug-in reads FirinMenzili = 20 on load.
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, AutoSmeltersPlugin.ModGUID + ".cfg"), "[Menziller]\nFirinMenzili = 20\n");
        EklentileriYukle();
        Wood = Esya("Wood", "$item_wood");
        Coal = Esya("Coal", "$item_coal");
        CopperOre = Esya("CopperOre", "$item_copperore");
        Copper = Esya("Copper", "$item_copper");
        Oyuncu = new GameObject("Player").AddComponent<Player>();
    }

    /// <summary>
    /// Each test gets a fresh StringWriter, so message assertions see only that test's output.
    /// </summary>
    protected KampTesti() => Console.SetOut(Mesajlar);

    public void Dispose()
    {
        // Plug-ins and the single static Player are kept, since they are created once for all
        // tests.
        foreach (var mb in UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).Where(m => !(m is BaseUnityPlugin || m is Player)))
        {
            UnityEngine.Object.Destroy(mb);
        }
        // These are the values later tests expect, such as the 35% cut and 1000-item limits.
        LessGreydwarfsPlugin.ModAktif.Value = true;
        LessGreydwarfsPlugin.AzaltmaYuzdesi.Value = 35;
        AutoSmeltersPlugin.KomurStokLimiti.Value = 1000;
        AutoSmeltersPlugin.KulceStokLimiti.Value = 1000;
    }

    /// <summary>
    /// One second of play: one ValteVia tick.
    /// </summary>
    protected static void Saniye() => Engine.RunFrame(1f);

    protected static int Say(Container sandik, ItemDrop esya)
    {
        // Adds stacks across all slots whose drop prefab is the given item.
        return sandik.GetInventory().GetAllItems().Where(i => i.m_dropPrefab == esya.gameObject).Sum(i => i.m_stack);
    }

    protected static ZDO Zdo(Component c) => c.GetComponent<ZNetView>().GetZDO();

    protected static int Yerde(ItemDrop esya)
    {
        // Counts loose ItemDrop objects by name, so items dropped on the ground are found.
        return UnityEngine.Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None).Count(d => d.name == esya.name);
    }
}
