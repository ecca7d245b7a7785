/*
 * Tests three plug-ins through a shared game harness: BelriLiaTestleri checks spawn limits in an
 * awakened zone, ValteViaTestleri checks automated smelters, fireplaces and chests, and
 * CoreTestleri checks the settings window and item categories. Each test builds buildings and
 * chests at set distances along one axis, advances time with Saniye, and then reads chest counts,
 * ZDO values, ground drops or captured console messages. Config values changed by a test are
 * restored by KampTesti.Dispose, so each test starts from the same limits.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BelriLia;
using Dorvovik_Core;
using UnityEngine;
using ValteVia;
using Xunit;
using static Kamp;

public class BelriLiaTestleri : KampTesti
{
    [Fact]
    public void UyananBolgedeBozCucelerAzalirDigerleriKalir()
    {
        // Only Greydwarf is cut, Neck keeps its numbers; 0.325 matches 0.5 reduced by 35%, the
        // value Dispose restores, so 0.5 × 0.65; the cap goes from 3 to 2.
        var liste = Bolge(("Greydwarf", 3, 0.5f), ("Neck", 3, 0.5f)).m_spawners;
        Assert.Equal(2, liste[0].m_maxSpawned);
        Assert.Equal(0.325f, liste[0].m_spawnChance, 4);
        Assert.Equal((3, 0.5f), (liste[1].m_maxSpawned, liste[1].m_spawnChance));

        // With ModAktif off, even a Greyling entry keeps its original cap and chance.
        LessGreydwarfsPlugin.ModAktif.Value = false;
        var kapali = Bolge(("Greyling", 3, 0.5f)).m_spawners[0];
        Assert.Equal((3, 0.5f), (kapali.m_maxSpawned, kapali.m_spawnChance));
    }
}

public class ValteViaTestleri : KampTesti
{
    [Fact]
    public void TusBakilanFirininOtomasyonunuDegistirirPencereAcikkenDegil()
    {
        // Key O toggles automation for the hovered building; GetBool defaults to true, so a
        // missing key counts as on and false proves the toggle ran.
        var firin = Firin("smelter", 0f, Coal, CopperOre, Copper);
        Oyuncu.m_hovering = firin.gameObject;
        Engine.PressKey(KeyCode.O);
        Engine.RunFrame(0.1f);
        Assert.False(Zdo(firin).GetBool("Dorvovik_FirinOto", true));
        Assert.Contains("[Center] Otomasyon: KAPALI", Mesajlar.ToString());

        // With the window open, O must not toggle: had it gone through, the flag would flip back
        // to true.
        Engine.PressKey(CorePlugin.PencereTusu);
        Engine.RunFrame(0.1f);
        Engine.PressKey(KeyCode.O);
        Engine.RunFrame(0.1f);
        Engine.PressKey(CorePlugin.PencereTusu);
        Engine.RunFrame(0.1f);
        Assert.False(Zdo(firin).GetBool("Dorvovik_FirinOto", true));
    }

    [Fact]
    public void EtiketlerOtomasyonDurumunuGosterir()
    {
        var firin = Firin("smelter", 0f, Coal, CopperOre, Copper);
        // The fire pit's flag is set to false, so its label reads KAPALI while the untouched
        // smelter reads ACIK for both ore and fuel hovers.
        var ocak = Yapi<Fireplace>("fire_pit", 0f, 0f);
        Zdo(ocak).Set("Dorvovik_FirinOto", false);
        Assert.EndsWith("Otomasyon: [<color=green>ACIK</color>] ([<color=orange>O</color>] Degistir)", firin.OnHoverAddOre());
        Assert.EndsWith("Otomasyon: [<color=green>ACIK</color>] ([<color=orange>O</color>] Degistir)", firin.OnHoverAddFuel());
        Assert.EndsWith("Otomatik Yakit: [<color=red>KAPALI</color>] ([<color=orange>O</color>] Degistir)", ocak.GetHoverText());
    }

    [Fact]
    public void FirinSaniyedeBirYakitVeBirCevherAlir()
    {
        var firin = Firin("smelter", 0f, Coal, CopperOre, Copper);
        // One tick takes exactly one coal and one ore: fuel 1, queued 1, and the chest goes from
        // 10 to 9 of each.
        var sandik = Sandik("chest", 5f, 0f, 0, (Coal, 10), (CopperOre, 10));
        Saniye();
        Assert.Equal((1f, 1), (Zdo(firin).GetFloat("fuel"), Zdo(firin).GetInt("queued")));
        Assert.Equal((9, 9), (Say(sandik, Coal), Say(sandik, CopperOre)));
        // The chest's inventory must be written back to its ZDO "items" string in the same
        // serialized form Inventory.Save produces.
        var kayit = new ZPackage();
        sandik.GetInventory().Save(kayit);
        Assert.Equal(kayit.GetBase64(), Zdo(sandik).GetString("items"));
        Assert.Contains("[TopLeft] Otomasyon: -1 CopperOre (Sandik #0, 5m)", Mesajlar.ToString());
    }

    [Fact]
    public void OcakOdunKorumasiUstundeOdunAlir()
    {
        var ocak = Yapi<Fireplace>("fire_pit", 0f, 0f);
        ocak.m_fuelItem = Wood;
        // Starting from 51 wood over two ticks, only the first tick takes wood (51 to 50); at 50
        // the second tick takes none, so fuel stays 1.
        var sandik = Sandik("chest", 5f, 0f, 0, (Wood, 51));
        Saniye();
        Saniye();
        Assert.Equal(1f, Zdo(ocak).GetFloat("fuel"));
        Assert.Equal(50, Say(sandik, Wood));
    }

    [Fact]
    public void CiktiTercihEdilenSandigaGiderSigmazsaYereDuser()
    {
        // No fuel item, so only ore matters; one second per product lets a single tick finish one
        // bar.
        var firin = Firin("smelter", 0f, null, CopperOre, Copper);
        firin.m_secPerProduct = 1f;
        var yakin = Sandik("chest_near", 2f, 0f, 0);
        // The label-3 chest at 15 m wins over the unlabelled chest at 2 m.
        var kulce = Sandik("chest_bars", 15f, 0f, 3);
        firin.GetComponent<ZNetView>().InvokeRPC("RPC_AddOre", "CopperOre");
        Saniye();
        Assert.Equal((1, 0), (Say(kulce, Copper), Say(yakin, Copper)));
        Assert.Contains("[TopLeft] Otomasyon: +1 Copper -> Sandik #3 (15m)", Mesajlar.ToString());

        // Both chests become 1x1 and are filled with wood, leaving no room, so the next bar must
        // drop on the ground.
        yakin.m_inventory = new Inventory(1, 1);
        kulce.m_inventory = new Inventory(1, 1);
        kulce.GetInventory().AddItem(Wood.m_itemData);
        yakin.GetInventory().AddItem(Wood.m_itemData);
        firin.GetComponent<ZNetView>().InvokeRPC("RPC_AddOre", "CopperOre");
        Saniye();
        Assert.Equal(1, Yerde(Copper));
    }

    [Fact]
    public void DosyadakiMenzilKullanilirAcikVeUzakSandikAtlanir()
    {
        // FirinMenzili comes from the file written in KampTesti; KomurStokLimiti is absent there,
        // so its default 1000 is written back into the file.
        Assert.Equal(20f, AutoSmeltersPlugin.FirinMenzili.Value);
        Assert.Contains("KomurStokLimiti = 1000", File.ReadAllText(Path.Combine(Paths.ConfigPath, AutoSmeltersPlugin.ModGUID + ".cfg")));
        var firin = Firin("smelter", 0f, Coal, CopperOre, Copper);
        var acik = Sandik("chest_open", 2f, 0f, 0, (Coal, 10));
        acik.m_inUse = true;
        var uzak = Sandik("chest_far", 25f, 0f, 0, (Coal, 10));
        var menzilde = Sandik("chest", 15f, 0f, 0, (Coal, 10));
        Saniye();
        // The open chest and the one at 25 m (beyond 20) keep 10 coal; only the chest at 15 m
        // gives one.
        Assert.Equal((10, 10, 9), (Say(acik, Coal), Say(uzak, Coal), Say(menzilde, Coal)));
    }

    [Fact]
    public void KomurVeKulceStokLimitleriIleOdunKorumasi()
    {
        // Coal already at 50 in range stops the kiln, and 50 copper next to the smelter stops it
        // too, so neither queues anything.
        AutoSmeltersPlugin.KomurStokLimiti.Value = 50;
        AutoSmeltersPlugin.KulceStokLimiti.Value = 50;
        var ocak = Firin("charcoal_kiln", 0f, null, Wood, Coal);
        Sandik("chest_wood", 5f, 0f, 0, (Wood, 51));
        var komur = Sandik("chest_coal", 6f, 0f, 0, (Coal, 50));
        var firin = Firin("smelter", 100f, null, CopperOre, Copper);
        Sandik("chest_ore", 105f, 0f, 0, (CopperOre, 10), (Copper, 50));
        Saniye();
        Assert.Equal((0, 0), (Zdo(ocak).GetInt("queued"), Zdo(firin).GetInt("queued")));

        // With the coal chest gone, the kiln may take wood again, but only down to the 50 reserve,
        // so 51 yields one queued item.
        UnityEngine.Object.Destroy(komur);
        Saniye();
        Saniye();
        Assert.Equal(1, Zdo(ocak).GetInt("queued"));
    }

    [Fact]
    public void GirdiAyniEtiketliSonraEtiketsizEnYakinSandiktanAlinir()
    {
        Firin("smelter", 0f, Coal, CopperOre, Copper);
        // The label-1 chest is used although three others are closer; the label-2 chest at 1 m is
        // never used.
        var etiketli = Sandik("chest_1", 15f, 0f, 1, (Coal, 10));
        var etiketsizUzak = Sandik("chest_far", 5f, 0f, 0, (Coal, 10));
        var etiketsizYakin = Sandik("chest_near", 2f, 0f, 0, (Coal, 10));
        var baska = Sandik("chest_2", 1f, 0f, 2, (Coal, 10));
        Saniye();
        Assert.Equal(9, Say(etiketli, Coal));

        // Without it, the nearest unlabelled chest (2 m) gives coal, the farther one (5 m) and
        // label 2 stay at 10.
        UnityEngine.Object.Destroy(etiketli);
        Saniye();
        Assert.Equal((10, 9, 10), (Say(etiketsizUzak, Coal), Say(etiketsizYakin, Coal), Say(baska, Coal)));
    }

    [Fact]
    public void CiktiAyniEtiketSonraEtiket3SonraEtiketsizSandigaGider()
    {
        var ocak = Firin("charcoal_kiln", 0f, null, Wood, Coal);
        ocak.m_secPerProduct = 1f;
        // Each pass destroys the chest that just received coal, so the order checked is label 1,
        // then label 3, then unlabelled, and label 2 never receives any.
        var sandiklar = new[] { Sandik("chest_1", 15f, 0f, 1), Sandik("chest_3", 10f, 0f, 3), Sandik("chest_0", 2f, 0f, 0) };
        var baska = Sandik("chest_2", 1f, 0f, 2);
        foreach (var sandik in sandiklar)
        {
            ocak.GetComponent<ZNetView>().InvokeRPC("RPC_AddOre", "Wood");
            Saniye();
            Assert.Equal(1, Say(sandik, Coal));
            UnityEngine.Object.Destroy(sandik);
        }
        Assert.Equal(0, Say(baska, Coal));
    }

    [Fact]
    public void OcakAdliFirinBilinmeyenGirdideIlkDonusumuKullanir()
    {
        var ocak = Firin("charcoal_kiln", 0f, null, Wood, Coal);
        ocak.m_secPerProduct = 1f;
        var sandik = Sandik("chest", 2f, 0f, 0);
        // FineWood is not one of the kiln's inputs, yet it still produces Coal.
        ocak.GetComponent<ZNetView>().InvokeRPC("RPC_AddOre", "FineWood");
        Saniye();
        Assert.Equal(1, Say(sandik, Coal));
    }

    [Fact]
    public void OtomasyonuKapaliFirinaDokunulmaz()
    {
        var firin = Firin("smelter", 0f, Coal, CopperOre, Copper);
        firin.m_secPerProduct = 1f;
        // Automation is off but fuel is set, so the smelter still makes the bar; the chest is not
        // drawn from or filled, and the bar lands on the ground.
        Zdo(firin).Set("Dorvovik_FirinOto", false);
        Zdo(firin).Set("fuel", 2f);
        var sandik = Sandik("chest", 5f, 0f, 0, (Coal, 10), (CopperOre, 10));
        firin.GetComponent<ZNetView>().InvokeRPC("RPC_AddOre", "CopperOre");
        Saniye();
        Assert.Equal((10, 10, 0), (Say(sandik, Coal), Say(sandik, CopperOre), Say(sandik, Copper)));
        Assert.Equal(1, Yerde(Copper));
    }
}

public class CoreTestleri : KampTesti
{
    [Fact]
    public void PencereAyarlariGruplarIleListelerVeSayiyiAraliktaTutar()
    {
        // 90 is above the slider's upper bound; opening the window clamps it to 60 and saves that
        // to the .cfg file.
        LessGreydwarfsPlugin.AzaltmaYuzdesi.Value = 90;
        Assert.False(CorePlugin.HerhangiPencereAcikMi());
        Engine.PressKey(CorePlugin.PencereTusu);
        Engine.RunFrame(0.1f);
        Assert.True(CorePlugin.HerhangiPencereAcikMi());
        var satirlar = Engine.DrawnLines;
        Assert.True(satirlar.IndexOf("== Boz Cuce Kontrolu ==") < satirlar.IndexOf("Azaltma Orani (%): Boz cuce dogum azaltma yuzdesi (%0 - %60)."));
        // The range slider shows the file's value 20 between its bounds.
        Assert.True(satirlar.IndexOf("== Otonom Firinlar ==") < satirlar.IndexOf("<10 |20| 75>"));
        Assert.Equal(60, LessGreydwarfsPlugin.AzaltmaYuzdesi.Value);
        Assert.Contains("AzaltmaYuzdesi = 60", File.ReadAllText(Path.Combine(Paths.ConfigPath, LessGreydwarfsPlugin.ModGUID + ".cfg")));

        Engine.PressKey(CorePlugin.PencereTusu);
        Engine.RunFrame(0.1f);
        Assert.False(CorePlugin.HerhangiPencereAcikMi());
    }

    [Fact]
    public void EsyaKategorileriBulunur()
    {
        // Wood and coal map to 1, ore to 2, bars to 3; an empty ItemData and null both give 0.
        Assert.Equal(1, EsyaKategorileri.KategoriBul(Wood.m_itemData));
        Assert.Equal(1, EsyaKategorileri.KategoriBul(Coal.m_itemData));
        Assert.Equal(2, EsyaKategorileri.KategoriBul(CopperOre.m_itemData));
        Assert.Equal(3, EsyaKategorileri.KategoriBul(Copper.m_itemData));
        Assert.Equal(0, EsyaKategorileri.KategoriBul(new ItemDrop.ItemData()));
        Assert.Equal(0, EsyaKategorileri.KategoriBul(null));
    }
}
