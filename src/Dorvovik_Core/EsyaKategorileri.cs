using System;

namespace Dorvovik_Core
{
    /// <summary>
    /// Chest categories of items, the numbers that chests are tagged with under
    /// "Dorvovik_SandikNo": 1 wood and fuel, 2 ore and scrap, 3 metal bars, 0 anything else.
    /// </summary>
    public static class EsyaKategorileri
    {
        private static readonly string[][] Kategoriler =
        {
            new string[0],
            new[] { "$item_wood", "$item_finewood", "$item_roundlog", "$item_coal", "$item_resin" },
            new[] { "$item_copperore", "$item_tinore", "$item_ironscrap", "$item_silverore", "$item_blackmetalscrap", "$item_flametalore" },
            new[] { "$item_copper", "$item_tin", "$item_bronze", "$item_iron", "$item_silver", "$item_blackmetal", "$item_flametal" },
        };

        /// <summary>
        /// Finds the category from the item's shared name token, such as "$item_copperore".
        /// </summary>
        public static int KategoriBul(ItemDrop.ItemData esya)
        {
            string ad = esya?.m_shared?.m_name;
            for (int no = 1; no < Kategoriler.Length; no++)
            {
                if (Array.IndexOf(Kategoriler[no], ad) >= 0) return no;
            }
            return 0;
        }
    }
}
