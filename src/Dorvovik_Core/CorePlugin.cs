using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dorvovik_Core
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class CorePlugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.dorvovik.core";
        public const string ModName = "Dorvovik_Core";
        public const string ModVersion = "1.0.0";

        /// <summary>
        /// The fixed key that opens and closes the settings window.
        /// </summary>
        public const KeyCode PencereTusu = KeyCode.F7;

        /// <summary>
        /// One registered setting: its group, label, description and the control that draws and
        /// changes it.
        /// </summary>
        private class Ayar
        {
            public string Grup;
            public string Ad;
            public string Aciklama;
            public Action Ciz;
        }

        private static readonly List<Ayar> ayarlar = new List<Ayar>();
        private static bool pencereAcik = false;
        private static Rect pencereAlani = new Rect(40f, 40f, 460f, 640f);

        /// <summary>
        /// True while the settings window is open, so other plug-ins can ignore their keys.
        /// </summary>
        public static bool HerhangiPencereAcikMi()
        {
            return pencereAcik;
        }

        /// <summary>
        /// Registers an on/off setting, drawn as a toggle.
        /// </summary>
        public static void AyarEkle(string grup, string ad, string aciklama, ConfigEntry<bool> ayar)
        {
            Ekle(grup, ad, aciklama, () => ayar.Value = GUILayout.Toggle(ayar.Value, ayar.Value ? "ACIK" : "KAPALI"));
        }

        /// <summary>
        /// Registers a key setting, drawn as a text field that takes a valid key name.
        /// </summary>
        public static void AyarEkle(string grup, string ad, string aciklama, ConfigEntry<KeyCode> ayar)
        {
            string metin = ayar.Value.ToString();
            Ekle(grup, ad, aciklama, () =>
            {
                metin = GUILayout.TextField(metin);
                if (Enum.TryParse(metin, true, out KeyCode tus) && Enum.IsDefined(tus)) ayar.Value = tus;
            });
        }

        /// <summary>
        /// Registers a whole number setting, drawn as a slider held within [min, max].
        /// </summary>
        public static void AyarEkle(string grup, string ad, string aciklama, ConfigEntry<int> ayar, int min, int max)
        {
            Ekle(grup, ad, aciklama, () => ayar.Value = Mathf.RoundToInt(GUILayout.HorizontalSlider(ayar.Value, min, max)));
        }

        /// <summary>
        /// Registers a decimal setting, drawn as a slider held within [min, max].
        /// </summary>
        public static void AyarEkle(string grup, string ad, string aciklama, ConfigEntry<float> ayar, float min, float max)
        {
            Ekle(grup, ad, aciklama, () => ayar.Value = GUILayout.HorizontalSlider(ayar.Value, min, max));
        }

        private static void Ekle(string grup, string ad, string aciklama, Action ciz)
        {
            ayarlar.Add(new Ayar { Grup = grup, Ad = ad, Aciklama = aciklama, Ciz = ciz });
        }

        private void Update()
        {
            if (Input.GetKeyDown(PencereTusu)) pencereAcik = !pencereAcik;
        }

        private void OnGUI()
        {
            if (pencereAcik) pencereAlani = GUILayout.Window(ModGUID.GetHashCode(), pencereAlani, PencereyiCiz, ModName + " Ayarlari (" + PencereTusu + ")");
        }

        /// <summary>
        /// Draws each group's name, then each setting's label, description and control.
        /// </summary>
        private void PencereyiCiz(int id)
        {
            foreach (var grup in ayarlar.GroupBy(a => a.Grup))
            {
                GUILayout.Label("== " + grup.Key + " ==");
                foreach (var ayar in grup)
                {
                    GUILayout.Label(ayar.Ad + ": " + ayar.Aciklama);
                    ayar.Ciz();
                }
            }
        }
    }
}
