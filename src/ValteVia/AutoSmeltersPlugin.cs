/*
 * Feeds nearby smelters, kilns and fireplaces from storage chests once per second, and routes
 * smelter output back into chests instead of dropping it. Update handles a hotkey that flips a
 * per-station flag stored in the station's network object. It then scans chests and stations and
 * pulls one fuel or raw item at a time through SandiktanAl, then invokes the station's add RPC.
 * The Spawn prefix stores finished output in a ranked chest, and the hover postfixes show the same
 * flag. Every chest change is written back through SandikZDOKaydet so the stored inventory matches
 * the live one.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Dorvovik_Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValteVia
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.dorvovik.core")]
    public class AutoSmeltersPlugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.dorvovik.autosmelters";
        public const string ModName = "ValteVia";
        public const string ModVersion = "5.0.0";

        /// <summary>
        /// Shared configuration entries, bound once in Awake and read on every tick and patch call.
        /// </summary>
        public static ConfigEntry<bool> ModAktif;
        public static ConfigEntry<bool> MesaleVeOcakOtomasyonu;
        public static ConfigEntry<bool> BildirimGoster;
        public static ConfigEntry<KeyCode> AcKapatTusu;

        public static ConfigEntry<float> FirinMenzili;
        public static ConfigEntry<int> KomurStokLimiti;
        public static ConfigEntry<int> KulceStokLimiti;
        public static ConfigEntry<int> MinimumOdunKorumasi;

        /// <summary>
        /// Seconds accumulated since the last automation pass; shared by all Update calls so the
        /// heavy scan runs about once a second.
        /// </summary>
        private static float genelSayac = 0f;

        /// <summary>
        /// Binds the settings and registers each with CorePlugin.AyarEkle. The numeric ranges are
        /// passed only there; Bind itself sets no range. Patching comes last so the patch methods
        /// never run before their config entries exist.
        /// </summary>
        private void Awake()
        {
            ModAktif = Config.Bind("Genel", "ModAktif", true, "Firin ve komur ocagi otomasyonunu acar/kapatir");
            MesaleVeOcakOtomasyonu = Config.Bind("Genel", "MesaleVeOcakOtomasyonu", true, "Mesale, kamp atesi, somine ve ocaklarin da sandiktan yakit cekmesini (odun korumali) saglar");
            BildirimGoster = Config.Bind("Genel", "BildirimGoster", true, "Firinlar malzeme cekip cikti koydugunda sol ustte bilgi gosterir");
            AcKapatTusu = Config.Bind("Kontroller", "AcKapatTusu", KeyCode.O, "Baktiginiz firin/ocak otomasyonunu acip kapatma tusu");
            
            FirinMenzili = Config.Bind("Menziller", "FirinMenzili", 50f, "Firinlarin sandik tarama mesafesi (10m - 75m)");
            KomurStokLimiti = Config.Bind("Stok Limitleri", "KomurStokLimiti", 1000, "Sandiklarda bu kadar komur birikince komur ocagi durur (50 - 3000)");
            KulceStokLimiti = Config.Bind("Stok Limitleri", "KulceStokLimiti", 1000, "Sandiklarda bir kulceden bu kadar birikince o cevher eritilmez (50 - 3000)");
            MinimumOdunKorumasi = Config.Bind("Stok Limitleri", "MinimumOdunKorumasi", 50, "Odun sandiginda en az bu kadar odun kalirsa komur ocagi, mesale ve ocaklar odun cekmez (0 - 1000)");

            CorePlugin.AyarEkle("Otonom Firinlar", "Mod Aktif", "Firin ve ocaklarin sandiktan beslenip bosalmasini acar.", ModAktif);
            CorePlugin.AyarEkle("Otonom Firinlar", "Mesale ve Ocak Otomasyonu", "Mesale, kamp atesi, somine ve ocaklari da odun korumasiyla besler.", MesaleVeOcakOtomasyonu);
            CorePlugin.AyarEkle("Otonom Firinlar", "Islem Bildirimleri", "Firinlar malzeme alip cikti koydugunda sol ustte bilgi verir.", BildirimGoster);
            CorePlugin.AyarEkle("Otonom Firinlar", "Firin Ac/Kapat Tusu", "Baktiginiz firinin otomasyonunu acip kapatir.", AcKapatTusu);
            CorePlugin.AyarEkle("Otonom Firinlar", "Firin Tarama Menzili (m)", "Firinlarin sandiklara erisim mesafesi (10m - 75m).", FirinMenzili, 10f, 75f);
            CorePlugin.AyarEkle("Otonom Firinlar", "Komur Stok Limiti", "Sandiklarda hedef komur sayisina ulasilinca ocak durur.", KomurStokLimiti, 50, 3000);
            CorePlugin.AyarEkle("Otonom Firinlar", "Kulce Stok Limiti", "Sandiklarda hedef kulce sayisina ulasilinca firin durur.", KulceStokLimiti, 50, 3000);
            CorePlugin.AyarEkle("Otonom Firinlar", "Minimum Odun Korumasi", "Evdeki odun bu sayinin altina duserse ocak, mesale ve komur ocagi odun cekmez.", MinimumOdunKorumasi, 0, 1000);

            // PatchAll with this type applies only the attribute-marked patch methods declared in
            // this class.
            new Harmony(ModGUID).PatchAll(typeof(AutoSmeltersPlugin));
        }

        /// <summary>
        /// Persists a chest's inventory after the code changes it. It claims ownership, serializes
        /// the inventory and stores it as base64 under the items key of the network object. It
        /// returns without writing if the view is invalid or the inventory is null.
        /// </summary>
        private static void SandikZDOKaydet(ZNetView nv, Inventory inv)
        {
            if (nv == null || !nv.IsValid() || inv == null) return;
            nv.ClaimOwnership();
            ZPackage pkg = new ZPackage();
            inv.Save(pkg);
            nv.GetZDO().Set("items", pkg.GetBase64());
        }

        /// <summary>
        /// Appends the automation state to the smelter's ore hover text. A missing flag reads as
        /// true, so stations that were never toggled count as automated.
        /// </summary>
        [HarmonyPatch(typeof(Smelter), "OnHoverAddOre")]
        [HarmonyPostfix]
        private static void FirinEtiketi(Smelter __instance, ref string __result)
        {
            if (!ModAktif.Value) return;
            ZNetView nv = __instance.GetComponentInParent<ZNetView>();
            if (nv != null && nv.IsValid())
            {
                string durum = nv.GetZDO().GetBool("Dorvovik_FirinOto", true) ? "<color=green>ACIK</color>" : "<color=red>KAPALI</color>";
                __result += string.Format("\nOtomasyon: [{0}] ([<color=orange>{1}</color>] Degistir)", durum, AcKapatTusu.Value.ToString());
            }
        }

        /// <summary>
        /// Same label on the fuel hover text, so both interaction points of a smelter show the
        /// state.
        /// </summary>
        [HarmonyPatch(typeof(Smelter), "OnHoverAddFuel")]
        [HarmonyPostfix]
        private static void YakitEtiketi(Smelter __instance, ref string __result)
        {
            if (!ModAktif.Value) return;
            ZNetView nv = __instance.GetComponentInParent<ZNetView>();
            if (nv != null && nv.IsValid())
            {
                string durum = nv.GetZDO().GetBool("Dorvovik_FirinOto", true) ? "<color=green>ACIK</color>" : "<color=red>KAPALI</color>";
                __result += string.Format("\nOtomasyon: [{0}] ([<color=orange>{1}</color>] Degistir)", durum, AcKapatTusu.Value.ToString());
            }
        }

        /// <summary>
        /// Fireplace hover label, shown only when fireplace automation is also enabled.
        /// </summary>
        [HarmonyPatch(typeof(Fireplace), "GetHoverText")]
        [HarmonyPostfix]
        private static void OcakVeMesaleEtiketi(Fireplace __instance, ref string __result)
        {
            if (!ModAktif.Value || !MesaleVeOcakOtomasyonu.Value) return;
            ZNetView nv = __instance.GetComponentInParent<ZNetView>();
            if (nv != null && nv.IsValid())
            {
                string durum = nv.GetZDO().GetBool("Dorvovik_FirinOto", true) ? "<color=green>ACIK</color>" : "<color=red>KAPALI</color>";
                __result += string.Format("\nOtomatik Yakit: [{0}] ([<color=orange>{1}</color>] Degistir)", durum, AcKapatTusu.Value.ToString());
            }
        }

        /// <summary>
        /// Returns chests that are active, not open by someone, have an inventory and a valid
        /// network view, and lie within FirinMenzili of the point. Only the output path calls this;
        /// Update does its own scan and filters by distance per station.
        /// </summary>
        private static List<Container> MenzildekiSandiklar(Vector3 merkez)
        {
            return UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None)
                .Where(c => c != null && c.isActiveAndEnabled && !c.IsInUse() && c.GetInventory() != null)
                .Where(c => c.GetComponentInParent<ZNetView>() != null && c.GetComponentInParent<ZNetView>().IsValid())
                .Where(c => Vector3.Distance(merkez, c.transform.position) <= FirinMenzili.Value)
                .ToList();
        }

        /// <summary>
        /// Wood reserve check. Items whose lowercased prefab name contains wood may be taken only
        /// while the in-range total exceeds MinimumOdunKorumasi. With a minimum of 50, a total of
        /// 50 blocks the take and 51 allows it, leaving 50. Any other fuel always passes, and a
        /// null fuel item never does.
        /// </summary>
        private static bool OdunKorumasiUygunMu(List<Container> sandiklar, ItemDrop yakitItem)
        {
            if (yakitItem == null) return false;
            string pName = yakitItem.name.ToLower();
            if (pName.Contains("wood"))
            {
                int toplamOdun = SandiklardaToplamSay(sandiklar, yakitItem);
                if (toplamOdun <= MinimumOdunKorumasi.Value) return false;
            }
            return true;
        }

        /// <summary>
        /// Per-frame entry point. The hotkey is handled every frame, and automation runs only after
        /// the one-second gate.
        /// </summary>
        private void Update()
        {
            if (!ModAktif.Value || Player.m_localPlayer == null) return;

            // The hotkey is ignored while any UI window, text input, map or inventory is open, so
            // typing the key elsewhere does not toggle a station.
            if (!CorePlugin.HerhangiPencereAcikMi() && !TextInput.IsVisible() && !Minimap.IsOpen() && !InventoryGui.IsVisible())
            {
                if (Input.GetKeyDown(AcKapatTusu.Value))
                {
                    GameObject target = Player.m_localPlayer.GetHoverObject();
                    Smelter firinHedef = target?.GetComponentInParent<Smelter>();
                    Fireplace ocakHedef = target?.GetComponentInParent<Fireplace>();
                    // If the hovered object belongs to both a smelter and a fireplace, the
                    // smelter's view is used.
                    ZNetView nv = firinHedef != null ? firinHedef.GetComponentInParent<ZNetView>() : ocakHedef?.GetComponentInParent<ZNetView>();
                    
                    if (nv != null && nv.IsValid())
                    {
                        // Ownership is claimed before the flag is written so the change is made by
                        // the owner. The toggle reads the current value with the same default of
                        // true as the labels.
                        nv.ClaimOwnership();
                        bool yeniDurum = !nv.GetZDO().GetBool("Dorvovik_FirinOto", true);
                        nv.GetZDO().Set("Dorvovik_FirinOto", yeniDurum);
                        Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Otomasyon: " + (yeniDurum ? "ACIK" : "KAPALI"));
                    }
                }
            }

            // The counter resets to zero rather than subtracting one, so any overshoot past a
            // second is dropped.
            genelSayac += Time.deltaTime;
            if (genelSayac < 1f) return;
            genelSayac = 0f;

            try
            {
                // One chest scan per tick, shared by all stations. Each station then narrows it by
                // distance.
                var tumSandiklar = UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None)
                    .Where(c => c != null && c.isActiveAndEnabled && !c.IsInUse() && c.GetInventory() != null)
                    .Where(c => c.GetComponentInParent<ZNetView>() != null && c.GetComponentInParent<ZNetView>().IsValid())
                    .ToList();

                // With no usable chest anywhere, the fireplace pass is skipped as well.
                if (tumSandiklar.Count == 0) return;

                var firinlar = UnityEngine.Object.FindObjectsByType<Smelter>(FindObjectsSortMode.None)
                    .Where(f => f != null && f.isActiveAndEnabled)
                    .ToList();

                foreach (var firin in firinlar)
                {
                    ZNetView firinNv = firin.GetComponentInParent<ZNetView>();
                    if (firinNv == null || !firinNv.IsValid()) continue;
                    if (!firinNv.GetZDO().GetBool("Dorvovik_FirinOto", true)) continue;

                    var firinSandiklari = tumSandiklar.Where(c => Vector3.Distance(firin.transform.position, c.transform.position) <= FirinMenzili.Value).ToList();
                    if (firinSandiklari.Count == 0) continue;

                    // Ownership is claimed before reading fuel and queue values and invoking the
                    // add RPCs for this smelter.
                    firinNv.ClaimOwnership();

                    float yakit = firinNv.GetZDO().GetFloat("fuel", 0f);
                    // Adds at most one fuel unit per tick, and only while at least one unit of
                    // space remains. With m_maxFuel 20, fuel 19 gets one more, but 19.5 does not.
                    if (firin.m_fuelItem != null && yakit <= (firin.m_maxFuel - 1f))
                    {
                        if (OdunKorumasiUygunMu(firinSandiklari, firin.m_fuelItem))
                        {
                            // The category number from EsyaKategorileri.KategoriBul steers
                            // SandiktanAl toward chests tagged with the same number.
                            int hedefYakitNo = EsyaKategorileri.KategoriBul(firin.m_fuelItem.m_itemData);
                            if (SandiktanAl(firin.transform.position, firinSandiklari, hedefYakitNo, firin.m_fuelItem, out _, out _))
                            {
                                firinNv.InvokeRPC("RPC_AddFuel");
                            }
                        }
                    }

                    // The queued count is compared with m_maxOre, so ore is added only while the
                    // smelter has room.
                    int currentOre = firinNv.GetZDO().GetInt("queued", 0);
                    if (currentOre < firin.m_maxOre && firin.m_conversion != null)
                    {
                        foreach (var conversion in firin.m_conversion)
                        {
                            if (conversion.m_from == null || conversion.m_to == null) continue;

                            // Totals are counted over the in-range chests only, so the stock
                            // limits apply per station, not worldwide.
                            int toplamCikti = SandiklardaToplamSay(firinSandiklari, conversion.m_to);
                            int toplamHammadde = SandiklardaToplamSay(firinSandiklari, conversion.m_from);

                            if (toplamHammadde <= 0) continue;

                            // A conversion whose output is named Coal uses the coal limit and also
                            // keeps the wood reserve, checked against the raw material total.
                            // Every other output uses the ingot limit per product.
                            if (conversion.m_to.name == "Coal")
                            {
                                if (toplamCikti >= KomurStokLimiti.Value) continue;
                                if (toplamHammadde <= MinimumOdunKorumasi.Value) continue;
                            }
                            else
                            {
                                if (toplamCikti >= KulceStokLimiti.Value) continue;
                            }

                            int hedefHammaddeNo = EsyaKategorileri.KategoriBul(conversion.m_from.m_itemData);
                            if (SandiktanAl(firin.transform.position, firinSandiklari, hedefHammaddeNo, conversion.m_from, out int kaynakNo, out float mesafe))
                            {
                                // The ore is added by prefab name through the smelter's own RPC,
                                // after one unit has already left a chest.
                                firinNv.InvokeRPC("RPC_AddOre", new object[] { conversion.m_from.name, false });

                                if (BildirimGoster.Value)
                                {
                                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, string.Format("Otomasyon: -1 {0} (Sandik #{1}, {2:F0}m)", conversion.m_from.name, kaynakNo, mesafe));
                                }
                                // Stops after the first successful conversion, so a smelter gets
                                // at most one raw item per tick.
                                break;
                            }
                        }
                    }
                }

                // The fireplace pass uses the same on/off flag, range, reserve rule and
                // one-unit-per-tick limit as smelter fuel.
                if (MesaleVeOcakOtomasyonu.Value)
                {
                    var ocaklar = UnityEngine.Object.FindObjectsByType<Fireplace>(FindObjectsSortMode.None)
                        .Where(fp => fp != null && fp.isActiveAndEnabled && fp.m_fuelItem != null)
                        .ToList();

                    foreach (var ocak in ocaklar)
                    {
                        ZNetView ocakNv = ocak.GetComponentInParent<ZNetView>();
                        if (ocakNv == null || !ocakNv.IsValid()) continue;
                        if (!ocakNv.GetZDO().GetBool("Dorvovik_FirinOto", true)) continue;

                        float ocakYakit = ocakNv.GetZDO().GetFloat("fuel", 0f);
                        if (ocakYakit > (ocak.m_maxFuel - 1f)) continue;

                        var ocakMenzilSandiklari = tumSandiklar.Where(c => Vector3.Distance(ocak.transform.position, c.transform.position) <= FirinMenzili.Value).ToList();
                        if (ocakMenzilSandiklari.Count == 0) continue;

                        if (!OdunKorumasiUygunMu(ocakMenzilSandiklari, ocak.m_fuelItem)) continue;

                        int ocakYakitNo = EsyaKategorileri.KategoriBul(ocak.m_fuelItem.m_itemData);
                        if (SandiktanAl(ocak.transform.position, ocakMenzilSandiklari, ocakYakitNo, ocak.m_fuelItem, out _, out _))
                        {
                            // Here ownership is claimed only after an item was actually removed,
                            // just before invoking the RPC.
                            ocakNv.ClaimOwnership();
                            ocakNv.InvokeRPC("RPC_AddFuel");
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Prefix on the smelter's output spawn. Returning false skips the game's own spawn because
        /// the output is already in a chest. Returning true lets the normal drop happen: when
        /// automation is off, when the output type cannot be resolved, when no chest is in range,
        /// or when no chest takes the whole stack.
        /// </summary>
        [HarmonyPatch(typeof(Smelter), "Spawn")]
        [HarmonyPrefix]
        private static bool CiktiyiSandigaKoy(Smelter __instance, string ore, int stack)
        {
            if (!ModAktif.Value || string.IsNullOrEmpty(ore) || stack <= 0) return true;

            ZNetView firinNv = __instance.GetComponentInParent<ZNetView>();
            if (firinNv != null && firinNv.IsValid() && !firinNv.GetZDO().GetBool("Dorvovik_FirinOto", true)) return true;

            ItemDrop hedefPrefab = null;
            if (__instance.m_conversion != null && __instance.m_conversion.Count > 0)
            {
                // The output is resolved first from the conversion whose input name matches ore,
                // ignoring case. For objects named like a kiln, the first conversion is the
                // fallback. Otherwise the ore string is looked up as an item prefab in ObjectDB.
                var conv = __instance.m_conversion.FirstOrDefault(c => c.m_from != null && c.m_from.name.Equals(ore, StringComparison.OrdinalIgnoreCase));
                if (conv == null && __instance.name.IndexOf("kiln", StringComparison.OrdinalIgnoreCase) >= 0) conv = __instance.m_conversion[0];
                if (conv != null && conv.m_to != null) hedefPrefab = conv.m_to;
            }
            if (hedefPrefab == null && ObjectDB.instance != null)
            {
                var go = ObjectDB.instance.GetItemPrefab(ore);
                if (go != null) hedefPrefab = go.GetComponent<ItemDrop>();
            }
            if (hedefPrefab == null) return true;

            // The registered scene prefab of the same name is preferred as the stored item's drop
            // prefab, with the ItemDrop's own object as fallback.
            GameObject targetObj = (ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(hedefPrefab.name) : null) ?? hedefPrefab.gameObject;
            int hedefNo = EsyaKategorileri.KategoriBul(hedefPrefab.m_itemData);

            List<Container> sandiklar = MenzildekiSandiklar(__instance.transform.position);
            if (sandiklar.Count == 0) return true;

            // Chests are ranked: 4 for a tag equal to a nonzero output category, 3 for tag 3, 2
            // for untagged, 1 for anything else, and nearest first within a rank. With category 5,
            // a chest tagged 5 at 40m is tried before an untagged one at 2m.
            var siraliSandiklar = sandiklar
                .OrderByDescending(s => {
                     int no = s.GetComponentInParent<ZNetView>()?.GetZDO()?.GetInt("Dorvovik_SandikNo", 0) ?? 0;
                     if (no == hedefNo && hedefNo != 0) return 4;
                     if (no == 3) return 3;
                     if (no == 0) return 2;
                     return 1;
                })
                .ThenBy(s => Vector3.Distance(__instance.transform.position, s.transform.position))
                .ToList();

            int kalan = stack;
            int hedefSandikNo = 0;
            float hedefMesafe = 0f;

            foreach (var kutu in siraliSandiklar)
            {
                if (kalan <= 0) break;
                ZNetView sNv = kutu.GetComponentInParent<ZNetView>();
                if (sNv == null || !sNv.IsValid()) continue;

                Inventory inv = kutu.GetInventory();
                if (inv == null) continue;

                // A fresh clone carries the full remaining count for each chest. The whole stack
                // must fit into a single chest; it is never split across chests.
                ItemDrop.ItemData klon = hedefPrefab.m_itemData.Clone();
                klon.m_dropPrefab = targetObj;
                klon.m_stack = kalan;

                if (inv.CanAddItem(klon, kalan))
                {
                    if (inv.AddItem(klon))
                    {
                        // The chest number and distance are read only after a successful add, and
                        // only for the notice text.
                        SandikZDOKaydet(sNv, inv);
                        hedefSandikNo = sNv.GetZDO().GetInt("Dorvovik_SandikNo", 0);
                        hedefMesafe = Vector3.Distance(__instance.transform.position, kutu.transform.position);
                        kalan = 0;
                        break;
                    }
                }
            }

            if (kalan == 0 && BildirimGoster.Value && Player.m_localPlayer != null)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, string.Format("Otomasyon: +{0} {1} -> Sandik #{2} ({3:F0}m)", stack, hedefPrefab.name, hedefSandikNo, hedefMesafe));
            }

            return (kalan > 0);
        }

        /// <summary>
        /// An inventory item matches when its drop prefab has the target's name, or when its shared
        /// display name equals the target's. The second test covers items whose drop prefab is
        /// unset.
        /// </summary>
        private static bool EsyaEslesirMi(ItemDrop.ItemData sandikEsyasi, ItemDrop hedefPrefab)
        {
            if (sandikEsyasi == null || hedefPrefab == null) return false;
            if (sandikEsyasi.m_dropPrefab != null && sandikEsyasi.m_dropPrefab.name == hedefPrefab.name) return true;
            if (sandikEsyasi.m_shared != null && hedefPrefab.m_itemData?.m_shared != null)
            {
                if (sandikEsyasi.m_shared.m_name == hedefPrefab.m_itemData.m_shared.m_name) return true;
            }
            return false;
        }

        /// <summary>
        /// Sums stack sizes of all matching items across the given chests. It returns 0 for an
        /// empty list.
        /// </summary>
        private static int SandiklardaToplamSay(List<Container> sandiklar, ItemDrop hedefPrefab)
        {
            int toplam = 0;
            foreach (var s in sandiklar)
            {
                Inventory inv = s.GetInventory();
                if (inv == null) continue;
                List<ItemDrop.ItemData> items = inv.GetAllItems();
                if (items == null) continue;
                foreach (var i in items)
                {
                    if (EsyaEslesirMi(i, hedefPrefab)) toplam += i.m_stack;
                }
            }
            return toplam;
        }

        /// <summary>
        /// Removes one unit of the target item from the best chest that holds it, and reports that
        /// chest's number and distance. Ranking is 3 for a chest whose nonzero tag equals sandikNo,
        /// 2 for untagged, and 1 otherwise, with the nearest first. It returns false and leaves the
        /// outputs at 0 when no chest has the item.
        /// </summary>
        private static bool SandiktanAl(Vector3 merkez, List<Container> sandiklar, int sandikNo, ItemDrop hedefPrefab, out int kaynakNo, out float mesafe)
        {
            kaynakNo = 0;
            mesafe = 0f;
            var secim = sandiklar.OrderByDescending(s => {
                 int no = s.GetComponentInParent<ZNetView>()?.GetZDO()?.GetInt("Dorvovik_SandikNo", 0) ?? 0;
                 if (no == sandikNo && sandikNo != 0) return 3;
                 if (no == 0) return 2;
                 return 1;
            }).ThenBy(s => Vector3.Distance(merkez, s.transform.position)).ToList();

            foreach (var kaynak in secim)
            {
                ZNetView nv = kaynak.GetComponentInParent<ZNetView>();
                if (nv == null || !nv.IsValid()) continue;
                Inventory inv = kaynak.GetInventory();
                if (inv == null) continue;

                List<ItemDrop.ItemData> items = inv.GetAllItems();
                if (items == null) continue;

                // Only the first matching stack in the chosen chest is touched. RemoveOneItem
                // takes a single unit from it.
                ItemDrop.ItemData bulunan = items.FirstOrDefault(i => EsyaEslesirMi(i, hedefPrefab));

                if (bulunan != null)
                {
                    inv.RemoveOneItem(bulunan);
                    // The chest change is saved before returning, so the caller's RPC follows an
                    // already persisted removal.
                    SandikZDOKaydet(nv, inv);
                    kaynakNo = nv.GetZDO().GetInt("Dorvovik_SandikNo", 0);
                    mesafe = Vector3.Distance(merkez, kaynak.transform.position);
                    return true;
                }
            }
            return false;
        }
    }
}
