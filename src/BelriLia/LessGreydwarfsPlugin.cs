/*
 * Cuts the spawn cap and spawn chance of four named greydwarf prefabs by a configurable
 * percentage. Awake binds two config entries, registers them with the core plugin, then applies
 * the Harmony patch in this class; the postfix runs after each SpawnSystem.Awake and reads both
 * entries at that moment.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace BelriLia
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.dorvovik.core", BepInDependency.DependencyFlags.HardDependency)]
    public class LessGreydwarfsPlugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.dorvovik.lessgreydwarfs";
        public const string ModName = "BelriLia";
        public const string ModVersion = "1.0.0";

        public static ConfigEntry<bool> ModAktif;
        public static ConfigEntry<int> AzaltmaYuzdesi;

        private void Awake()
        {
            ModAktif = Config.Bind("Genel", "ModAktif", true, "Boz cuce populasyonu azaltma sistemini acar/kapatir");
            AzaltmaYuzdesi = Config.Bind("Denge", "AzaltmaYuzdesi", 35, "Boz cuce dogum oranini yuzde kac azaltsin? (0 - 60)");

            Dorvovik_Core.CorePlugin.AyarEkle("Boz Cuce Kontrolu", "Mod Aktif", "Ormandaki boz cuce turlerinin dogum sikligini azaltir.", ModAktif);
            Dorvovik_Core.CorePlugin.AyarEkle("Boz Cuce Kontrolu", "Azaltma Orani (%)", "Boz cuce dogum azaltma yuzdesi (%0 - %60).", AzaltmaYuzdesi, 0, 60);

            Harmony harmony = new Harmony(ModGUID);
            // Passing this type patches only the attributed methods declared in this class.
            harmony.PatchAll(typeof(LessGreydwarfsPlugin));
        }

        [HarmonyPatch(typeof(SpawnSystem), "Awake")]
        [HarmonyPostfix]
        static void BozCuceAzalt(SpawnSystem __instance)
        {
            // Toggling ModAktif affects only SpawnSystems that wake afterwards; entries already
            // scaled stay scaled.
            if (!ModAktif.Value || __instance.m_spawnLists == null) return;

            // With the default 35 this gives 0.35, so each value below is multiplied by 0.65.
            float kesinti = AzaltmaYuzdesi.Value / 100f;

            foreach (var liste in __instance.m_spawnLists)
            {
                if (liste?.m_spawners == null) continue;

                foreach (var spawner in liste.m_spawners)
                {
                    if (spawner.m_prefab == null) continue;
                    
                    string isim = spawner.m_prefab.name;
                    // Matching is by exact prefab name; every other creature is untouched.
                    if (isim == "Greydwarf" || isim == "Greydwarf_Elite" || isim == "Greydwarf_Shaman" || isim == "Greyling")
                    {
                        // Boz cuce doğum sınırlarını ve olasılığı oransal olarak kısıyoruz
                        spawner.m_maxSpawned = Mathf.Max(1, Mathf.RoundToInt(spawner.m_maxSpawned * (1f - kesinti)));
                        // A chance of 1 becomes 0.65; the cap above turns a max of 3 into
                        // RoundToInt(1.95) = 2 and never drops below 1.
                        spawner.m_spawnChance *= (1f - kesinti);
                    }
                }
            }
        }
    }
}
