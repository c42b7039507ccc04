/*
 * Clones vanilla items into food-weapons and armour, then renames them, restats them and gives
 * each a recipe, one ArsenalDef per item. Arm hands Build to ForgePatches as a callback that
 * receives a prefab lookup, and it also declares every edible item to FryGenerator straight away.
 * Build walks ArsenalLibrary.All and isolates each item in its own try. Built and Refused persist
 * across calls, so a repeated Build skips finished items and warns only once about each missing
 * one. ResetForTests clears both lists so a build can start from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldenor.Config;
using Seldenor.Kitchen;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Content
{
    // A thing with a FUNCTION. Not warts - weapons.
    //
    // Each one is a clone of a vanilla item, renamed, restatted and given a
    // recipe. Anything with food values is also declared to the fryer as an
    // ingredient.
    static class Arsenal
    {
        /// <summary>
        /// Keys of items already cloned. BuildOne checks this first, so a second Build pass never
        /// clones the same item twice.
        /// </summary>
        static readonly List<string> Built = new List<string>();
        /// <summary>
        /// Maps a key to the missing prefab name or failure text. Only the first reason per key is
        /// kept, and the entry is removed if a later pass builds that key.
        /// </summary>
        static readonly Dictionary<string, string> Refused = new Dictionary<string, string>(StringComparer.Ordinal);

        internal static IEnumerable<string> BuiltKeys { get { return Built; } }
        internal static IReadOnlyDictionary<string, string> RefusedKeys { get { return Refused; } }
        internal static int BuiltCount { get { return Built.Count; } }

        /// <summary>
        /// Fryer declarations happen here without any ArsenalEnabled check, so edible names reach
        /// the fryer even when Build later declines to make the items.
        /// </summary>
        internal static void Arm()
        {
            ForgePatches.Register(Build);
            foreach (var def in ArsenalLibrary.All)
                if (def.IsEdible) FryGenerator.DeclareIngredient(def.Name);
        }

        static void Build(Func<string, GameObject> find)
        {
            // An unbound config entry counts as disabled.
            if (ModConfig.ArsenalEnabled == null || !ModConfig.ArsenalEnabled.Value) return;
            foreach (var def in ArsenalLibrary.All)
            {
                // One def that throws is refused and logged, and the loop continues, so the
                // remaining items still build.
                try { BuildOne(def, find); }
                catch (Exception e)
                {
                    Refuse(def, "threw while building: " + e.Message);
                    Log.Error("Arsenal item '" + def.Key + "' failed: " + e);
                }
            }
        }

        /// <summary>
        /// The order is clone, dress, recipe, then mark as built. If Dress or Recipe throws, the
        /// key is never added to Built, so the next Build pass tries that item again.
        /// </summary>
        static void BuildOne(ArsenalDef def, Func<string, GameObject> find)
        {
            if (Built.Contains(def.Key)) return;
            var source = find(def.Source);
            // The source prefab name itself is recorded as the missing thing.
            if (source == null) { Refuse(def, def.Source); return; }
            var made = PrefabForge.MakeItem(source, def.Name, false);
            // A null clone records nothing either way, so a later pass retries it.
            if (made == null) return;
            Dress(made, def);
            Recipe(made, def, find);
            Built.Add(def.Key);
            // Drops any refusal left over from an earlier failed pass.
            Refused.Remove(def.Key);
        }

        /// <summary>
        /// The warning is logged once per key, because repeat refusals return before logging.
        /// </summary>
        static void Refuse(ArsenalDef def, string missing)
        {
            if (Refused.ContainsKey(def.Key)) return;
            Refused[def.Key] = missing;
            Log.Warn("Arsenal item '" + def.Display + "' skipped: no prefab named '" + missing + "'. Everything else still builds.");
        }

        /// <summary>
        /// Writes the def's values onto the clone's shared item data. A stat left at zero (or a
        /// skill left at None) keeps the cloned source's value, so Carving Fork, which sets only
        /// Pierce 20, keeps whatever blunt and slash damage its source prefab has.
        /// </summary>
        static void Dress(GameObject go, ArsenalDef def)
        {
            var drop = go.GetComponent<ItemDrop>();
            var shared = drop == null || drop.m_itemData == null ? null : drop.m_itemData.m_shared;
            if (shared == null)
            {
                Log.Warn("'" + def.Name + "' has no ItemDrop - '" + def.Source + "' is not the prefab this expected.");
                return;
            }
            shared.m_name = def.Display;
            shared.m_description = def.Blurb;
            if (def.Skill != Skills.SkillType.None) shared.m_skillType = def.Skill;
            if (def.Blunt > 0f) shared.m_damages.m_blunt = def.Blunt;
            if (def.Slash > 0f) shared.m_damages.m_slash = def.Slash;
            if (def.Pierce > 0f) shared.m_damages.m_pierce = def.Pierce;
            if (def.Armour > 0f) shared.m_armor = def.Armour;
            // The test is != 0 rather than > 0 so that negative values such as the boots' -0.08
            // still apply.
            if (def.MovementModifier != 0f) shared.m_movementModifier = def.MovementModifier;
            // For Salami this sets food 20, stamina 14 and burn time 1200, with regen fixed at 1.
            if (def.IsEdible)
            {
                shared.m_food = def.Health;
                shared.m_foodStamina = def.Stamina;
                shared.m_foodBurnTime = def.Duration;
                shared.m_foodRegen = 1f;
            }
        }

        static void Recipe(GameObject made, ArsenalDef def, Func<string, GameObject> find)
        {
            var drop = made.GetComponent<ItemDrop>();
            if (drop == null) return;

            // Costs pair with amounts by index, and a missing amount defaults to 1. For example,
            // three CostItems with two CostAmounts make the third item cost 1. Each name is looked
            // up through PrefabForge.Find first and then the lookup passed in.
            var resources = new List<Piece.Requirement>();
            for (int i = 0; i < def.CostItems.Length; i++)
            {
                int amount = i < def.CostAmounts.Length ? def.CostAmounts[i] : 1;
                var req = PrefabForge.Cost(n => PrefabForge.Find(n) ?? find(n), def.CostItems[i], amount);
                // If any one cost item is unavailable, the whole recipe is abandoned rather than
                // made with a partial cost; the item itself stays built.
                if (req.Length == 0)
                {
                    Log.Warn("No recipe for '" + def.Display + "': this install has no '" + def.CostItems[i] + "'.");
                    return;
                }
                resources.Add(req[0]);
            }

            // Named from the prefab name, so salami gets Recipe_nsg_salami. Each craft yields one
            // item at station level 1.
            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + def.Name;
            recipe.m_item = drop;
            recipe.m_amount = 1;
            recipe.m_enabled = true;
            recipe.m_minStationLevel = 1;
            recipe.m_resources = resources.ToArray();

            // If no station is named, or the named one has no CraftingStation, m_craftingStation
            // is left unset.
            if (!string.IsNullOrEmpty(def.Station))
            {
                var stationObject = find(def.Station);
                var station = stationObject == null ? null : stationObject.GetComponent<CraftingStation>();
                if (station == null)
                {
                    Log.Warn("'" + def.Display + "' wanted station '" + def.Station + "', which is not here - it will be craftable bare-handed.");
                    PrefabForge.WantStation(recipe, def.Station);
                }
                else
                    recipe.m_craftingStation = station;
            }
            PrefabForge.AddRecipe(recipe);
        }

        internal static void ResetForTests()
        {
            Built.Clear();
            Refused.Clear();
        }
    }

    /// <summary>
    /// Data for one arsenal item. Zero stats and the None skill mean "keep the source's value", as
    /// Dress reads them.
    /// </summary>
    sealed class ArsenalDef
    {
        internal string Key;
        internal string Display;
        internal string Blurb;
        internal string Source;        // prefab cloned for the visuals
        internal string[] CostItems;
        internal int[] CostAmounts;
        internal string Station;
        internal float Blunt;
        internal float Slash;
        internal float Pierce;
        internal Skills.SkillType Skill;
        internal float Armour;
        internal float MovementModifier;
        internal int Health;
        internal int Stamina;
        internal float Duration;

        /// <summary>
        /// Any health or stamina makes the item food. Salami is edible; Carving Fork and the armour
        /// are not.
        /// </summary>
        internal bool IsEdible { get { return Health > 0 || Stamina > 0; } }
        /// <summary>
        /// The prefab name, for example nsg_baguette. It is also the name declared to the fryer and
        /// the base of the recipe name.
        /// </summary>
        internal string Name { get { return "nsg_" + Key; } }
    }

    static class ArsenalLibrary
    {
        /// <summary>
        /// List order is build order. Keys must be unique, because Built and Refused are keyed by
        /// Key.
        /// </summary>
        internal static readonly List<ArsenalDef> All = new List<ArsenalDef>
        {

            new ArsenalDef
            {
                Key = "salami", Display = "Salami",
                Blurb = "Cured hard enough to be structural. Dual wield them.",
                Source = "Club",
                Station = "piece_workbench", CostItems = new[] { "RawMeat", "Thistle" }, CostAmounts = new[] { 4, 2 },
                Blunt = 18, Health = 20, Stamina = 14, Duration = 1200
            },
            new ArsenalDef
            {
                Key = "baguette", Display = "Baguette",
                Blurb = "Day-old. Astonishingly rigid. Holds an edge, briefly.",
                Source = "SwordBronze",
                Station = "piece_workbench", CostItems = new[] { "Barley", "Honey" }, CostAmounts = new[] { 6, 2 },
                Slash = 22, Health = 14, Stamina = 26, Duration = 1000
            },
            new ArsenalDef
            {
                Key = "carving_fork", Display = "Carving Fork",
                Blurb = "Two prongs, for the parts of dinner that argue back.",
                Source = "KnifeCopper",
                Station = "piece_workbench", CostItems = new[] { "Bronze", "Wood" }, CostAmounts = new[] { 2, 4 },
                Pierce = 20
            },

            // Clothes that are worth wearing because of what they are made of.

            new ArsenalDef
            {
                Key = "chainmail_apron", Display = "Chainmail Apron",
                Blurb = "Mail where the splashes land. Open at the back, like all aprons.",
                Source = "ArmorBronzeChest",
                Station = "forge", CostItems = new[] { "Bronze", "LeatherScraps" }, CostAmounts = new[] { 5, 4 },
                Armour = 8
            },
            new ArsenalDef
            {
                Key = "chainmail_spaghetti", Display = "Chainmail Spaghetti",
                Blurb = "Nobody has explained how these are made. Nobody wants to know.",
                Source = "ArmorBronzeLegs",
                Station = "forge", CostItems = new[] { "Bronze", "LeatherScraps" }, CostAmounts = new[] { 5, 4 },
                Armour = 8
            },
            new ArsenalDef
            {
                Key = "clown_boots", Display = "Clown Boots",
                Blurb = "Every step lifts the people near you, and tells everything else exactly where you are.",
                Source = "ArmorLeatherLegs",
                Station = "piece_workbench", CostItems = new[] { "LeatherScraps", "Resin" }, CostAmounts = new[] { 8, 4 },
                Armour = 3, MovementModifier = -0.08f
            },
        };

        /// <summary>
        /// Matching ignores case and returns the first match. A null or empty key returns null.
        /// </summary>
        internal static ArsenalDef Find(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            foreach (var d in All) if (string.Equals(d.Key, key, StringComparison.OrdinalIgnoreCase)) return d;
            return null;
        }

    }
}
