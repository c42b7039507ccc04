/*
 * Holds the fixed table of every prefab name the mod ships, each paired with the name hash
 * recorded for it, plus a short list of hashes that must never be used. WorldSafety.Verify walks
 * Sealed once per session. For each entry it recomputes the name's hash and compares it with the
 * stored value, then asks IsPoison about every hash that matched, and trips SafeMode on any
 * disagreement. Both collections are static readonly and are only ever read. Adding a prefab means
 * adding its name and hash here. Verify checks every entry, so a wrong stored hash trips safe mode
 * at every startup.
 */
using System.Collections.Generic;

namespace Seldenor.Safety
{
    /// <summary>
    /// The names this mod is allowed to ship, and the hash every one of them
    /// must keep forever.
    ///
    /// Valheim stores which prefab each placed piece is by its name hash, and
    /// that hash is the only thing it has: rename a prefab and every world
    /// holding the old one finds an object it cannot type. Changing what a
    /// prefab is made of keeps the hash and it works already. Changing the name
    /// is a migration.
    /// </summary>
    internal static class PrefabRegistry
    {
        /// <summary>
        /// Shipped names and their hashes. The startup check in
        /// <see cref="WorldSafety"/> trips safe mode if the game no longer
        /// agrees - either because a name changed (the bug), or because our hash
        /// function does not match the game's (which would make every check here
        /// a lie).
        /// </summary>
        internal static readonly IReadOnlyDictionary<string, int> Sealed = new Dictionary<string, int>
        {
            // ---- Standalone structures -------------------------------------
            { "nsg_bakery_counter",                   1615177184 },
            { "nsg_raspberry_pie",                   -1178076178 },

            // ---- Crops (family = nsg_<tag>) ---------------------------------
            { "nsg_wheat",                            1295845642 },
            { "nsg_sapling_wheat",                    1219832243 },
            { "nsg_pickable_wheat",                   -548530506 },
            { "nsg_wild_wheat",                      -1375403029 },

            { "nsg_sugarcane",                        1240372990 },
            { "nsg_sapling_sugarcane",               -2034885825 },
            { "nsg_pickable_sugarcane",                864553594 },
            { "nsg_wild_sugarcane",                    368389679 },

            { "nsg_boarvine",                        -1943912369 },
            { "nsg_sapling_boarvine",                -1448417170 },
            { "nsg_pickable_boarvine",               -1776789649 },
            { "nsg_wild_boarvine",                   -1138842508 },

            { "nsg_beet",                             790531171 },
            { "nsg_beet_seed",                       1265411611 },
            { "nsg_sapling_beet",                     264412282 },
            { "nsg_pickable_beet",                  -1477530029 },
            { "nsg_wild_beet",                      -1034093112 },

            { "nsg_cucumber",                         643349953 },
            { "nsg_cucumber_seed",                   -212989403 },
            { "nsg_sapling_cucumber",               -1649228702 },
            { "nsg_pickable_cucumber",              -1039055215 },
            { "nsg_wild_cucumber",                  -1724751020 },

            { "nsg_cabbage",                        -2092085398 },
            { "nsg_cabbage_seed",                    -134995586 },
            { "nsg_sapling_cabbage",                  -64253191 },
            { "nsg_pickable_cabbage",                 351371414 },
            { "nsg_wild_cabbage",                    2016977073 },

            { "nsg_pearl",                           -310387129 },
            { "nsg_pearl_seed",                       298584679 },
            { "nsg_sapling_pearl",                   1945577830 },
            { "nsg_pickable_pearl",                   136562287 },
            { "nsg_wild_pearl",                      1860622012 },

            { "nsg_eggplant",                         490147459 },
            { "nsg_eggplant_seed",                    520699875 },
            { "nsg_sapling_eggplant",                 703131508 },
            { "nsg_pickable_eggplant",                151410155 },
            { "nsg_wild_eggplant",                  -1282188386 },

            // ---- Stations (family x tier) -------------------------------
            { "nsg_station_deepfryer_stone",         -619363646 },
            { "nsg_station_deepfryer_bronze",        1312460595 },
            { "nsg_station_deepfryer_iron",           149758315 },
            { "nsg_station_deepfryer_nordicsteel",   -789918229 },
            { "nsg_station_cookingchute_stone",      -576781569 },
            { "nsg_station_cookingchute_bronze",     -963729708 },
            { "nsg_station_cookingchute_iron",       1740061666 },
            { "nsg_station_cookingchute_nordicsteel", -898825876 },
            { "nsg_station_cauldronsloop_stone",     1215800759 },
            { "nsg_station_cauldronsloop_bronze",    -727234112 },
            { "nsg_station_cauldronsloop_iron",       999002486 },
            { "nsg_station_cauldronsloop_nordicsteel",665151656 },
            { "nsg_station_meadmasher_stone",       -985680979 },
            { "nsg_station_meadmasher_bronze",       1619526924 },
            { "nsg_station_meadmasher_iron",         1605777958 },
            { "nsg_station_meadmasher_nordicsteel", -1528691388 },
            { "nsg_station_hydroponics_stone",       -247512120 },
            { "nsg_station_hydroponics_bronze",      -679666683 },
            { "nsg_station_hydroponics_iron",        1076008389 },
            { "nsg_station_hydroponics_nordicsteel", -844867507 },
            { "nsg_station_fishfarm_stone",          -435243522 },
            { "nsg_station_fishfarm_bronze",          338280205 },
            { "nsg_station_fishfarm_iron",            564982357 },
            { "nsg_station_fishfarm_nordicsteel",     644672581 },
            { "nsg_station_animalhovel_stone",        861772152 },
            { "nsg_station_animalhovel_bronze",      -341219625 },
            { "nsg_station_animalhovel_iron",        -943796641 },
            { "nsg_station_animalhovel_nordicsteel",  351774671 },

            // ---- Food -----------------------------------------------------
            { "nsg_salami",                           416697630 },

            // ---- Equipment -------------------------------------------------
            { "nsg_baguette",                        -1586020524 },
            { "nsg_carving_fork",                    -1645866242 },
            { "nsg_chainmail_apron",                  -484975604 },
            { "nsg_chainmail_spaghetti",               288079891 },
            { "nsg_clown_boots",                      1194448798 },
            { "nsg_pie_counter",                      -268842416 },

            // ---- Materials -------------------------------------------------
            { "nsg_nordic_steel",                     -64664674 },
            { "nsg_smoke_hook",                       1263951638 },
            { "nsg_flour",                            -821358617 },
            { "nsg_bread",                           2075801041 },
            { "nsg_sugar",                           1094594779 },

            // ---- Brews -----------------------------------------------------
            { "nsg_pearl_oil",                         34443386 },
            { "nsg_red_brew_base",                   1062572809 },
            { "nsg_red_brew",                        1818933387 },
            { "nsg_gore_brew_base",                  1642702925 },
            { "nsg_gore_brew",                        537374583 },
        };

        /// <summary>
        /// Hashes Valheim destroys on sight when an object is created. A prefab
        /// the mod named one of these would arrive already gone.
        /// </summary>
        internal static readonly int[] Poison =
        {
            1332933305,
            -1334479845,
        };

        /// <summary>
        /// Scans Poison from start to end and compares each entry with the given hash. It returns
        /// true on the first match and false when nothing matches, which includes an empty Poison
        /// array. Verify calls it only after a name's hash has already matched its recorded value.
        /// A true result therefore means the name itself is unusable: correcting the table cannot
        /// help, and only a different name can.
        /// </summary>
        internal static bool IsPoison(int hash)
        {
            // The order of Poison has no effect on the result, because any match returns at once.
            for (int i = 0; i < Poison.Length; i++)
            {
                // This is exact integer equality, so a value that differs only by sign does not
                // match. Entries must be stored exactly as the hash function returns them,
                // negatives included.
                if (Poison[i] == hash)
                {
                    // The scan stops at the first hit, so a duplicate entry in Poison would change
                    // nothing.
                    return true;
                }
            }
            // Reached only when no entry matched, which is also the result for an empty array.
            return false;
        }
    }
}
