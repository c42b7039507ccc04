/*
 * Reads the game's item database into the larder, then plans and bakes pies from it. A Harmony
 * postfix on ObjectDB.Awake runs Scan, which records every item with a positive food value and
 * takes meats and greens, chosen by configured name fragments, as pie ingredients. Scan then plans
 * the pies and passes the same larder on to the fryer, the jerky and the animation harvest. Bake,
 * registered with the forge by Arm, runs only when pies are enabled and rescans if needed. It
 * clones the configured base item once per planned pie and gives each a recipe at the configured
 * station.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Seldenor.Config;
using Seldenor.Content;
using Seldenor.Martial;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Kitchen
{
    /// <summary>
    /// Pies made from anything that is edible, baked at a crafting station.
    ///
    /// The foods are read out of ObjectDB once it has loaded; the pies are
    /// ordinary game items cloned from a base food, each with an ordinary
    /// recipe over the ingredients it is named after.
    /// </summary>
    internal static class Pies
    {
        /// <summary>
        /// Replaced on every Scan.
        /// </summary>
        private static readonly List<PieRecipe> Planned = new List<PieRecipe>();

        internal static bool Scanned { get; private set; }

        internal static IEnumerable<PieRecipe> Recipes => Planned;

        internal static int Count => Planned.Count;

        /// <summary>Reads the larder once ObjectDB has woken.</summary>
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        internal static class ScanOnLoad
        {
            [HarmonyPostfix]
            private static void Postfix()
            {
                // A failure while reading is logged as a warning, so it does not escape the
                // postfix into ObjectDB.Awake.
                try { Scan(); }
                catch (Exception e) { Log.Warn("Could not read the larder: " + e.Message); }
            }
        }

        /// <summary>
        /// Reads everything edible out of ObjectDB and decides what the pies are,
        /// then plans the fryer and the jerky from the same larder.
        /// </summary>
        internal static void Scan()
        {
            ObjectDB db = ObjectDB.instance;
            // Before the database exists nothing happens, and Scanned stays false, so Bake will
            // try again.
            if (db == null || db.m_items == null) return;

            List<PieIngredient> candidates = new List<PieIngredient>();
            // The larder is emptied before the loop, so a rescan does not add each food twice.
            Larder.Clear();

            foreach (GameObject prefab in db.m_items)
            {
                if (prefab == null) continue;

                ItemDrop item = prefab.GetComponent<ItemDrop>();
                ItemDrop.ItemData.SharedData data = item == null ? null : item.m_itemData?.m_shared;
                if (data == null) continue;

                // A pie needs a food value to be worth anything.
                if (data.m_food <= 0f) continue;

                // The prefab's object name is the key for every later lookup, conversion and fried
                // or jerky name.
                string prefabName = prefab.name;
                // Meat or green is decided by the configured name fragments.
                bool meat = Config.ModConfig.MatchesFragment(prefabName, ModConfig.PieMeats?.Value);

                // An item can match both lists; IsMeat is then true, so the pie generator treats
                // it as meat.
                bool greens = Config.ModConfig.MatchesFragment(
                    prefabName, ModConfig.PieVegetables?.Value);

                // For example, "$item_cooked_fish" reads as "Cooked Fish" and shortens to "Fish".
                PieIngredient food = new PieIngredient
                {
                    PrefabName = prefabName,
                    DisplayName = data.m_name,
                    Shortened = PieGenerator.Shorten(Localised(data.m_name)),
                    Health = data.m_food,
                    Stamina = data.m_foodStamina,
                    Duration = data.m_foodBurnTime,
                    Eitr = data.m_foodEitr,
                    IsMeat = meat,
                };
                // Every item with food enters the larder, even those that are neither meat nor
                // green, so the fryer and jerky planners see them all.
                Larder.Add(food);

                // The mod's own items and unbaked intermediates are not pie ingredients.
                if ((meat || greens) && !FryGenerator.IsOurs(prefabName) &&
                    !FryGenerator.IsNotFood(prefabName))
                {
                    // Only meats or greens that are neither the mod's own nor unbaked
                    // intermediates become pie ingredients.
                    candidates.Add(food);
                }
            }

            Planned.Clear();
            // A missing limit setting falls back to 40.
            Planned.AddRange(PieGenerator.Build(
                candidates, ModConfig.PieLimit?.Value ?? 40));
            Scanned = true;

            // These read the larder filled above, so they must come after the loop; they run even
            // when baking is off.
            Fryer.Plan();
            Jerky.Scan();
            Martial.AnimationVocabulary.Harvest(db);

            Log.Info(
                "Larder: " + Larder.Count + " food(s), " +
                candidates.Count + " pie ingredient(s), " +
                Planned.Count + " pie(s) planned. " +
                ((ModConfig.PiesEnabled != null && ModConfig.PiesEnabled.Value)
                    ? "Baking is ON."
                    : "Baking is off - run nsg.pies to see the list, and turn on Content.Pies to bake them."));
        }

        /// <summary>
        /// A readable name for a food's name token: "$item_honey_glazed" becomes
        /// "Honey Glazed". Text that is not a token is returned as it is.
        /// </summary>
        private static string Localised(string token)
        {
            // Null or empty gives an empty string.
            if (string.IsNullOrEmpty(token)) return string.Empty;
            if (!token.StartsWith("$", StringComparison.Ordinal)) return token;

            string stripped = token.TrimStart('$');
            // 5 is the length of "item_".
            if (stripped.StartsWith("item_", StringComparison.OrdinalIgnoreCase))
                stripped = stripped.Substring(5);

            string[] words = stripped.Split('_');
            System.Collections.Generic.List<string> capitalised = new System.Collections.Generic.List<string>();
            foreach (string word in words)
            {
                // Empty pieces from doubled underscores are skipped, so "$item_a__b" gives "A B".
                if (word.Length == 0) continue;
                capitalised.Add(char.ToUpperInvariant(word[0]) + word.Substring(1));
            }
            // If no word survives, as with "$item_", the stripped text is returned, which is then
            // empty.
            return capitalised.Count == 0 ? stripped : string.Join(" ", capitalised.ToArray());
        }

        /// <summary>Registers <see cref="Bake"/> with the forge.</summary>
        internal static void Arm()
        {
            ForgePatches.Register(Bake);
        }

        /// <summary>
        /// Builds the planned pies, cloned from the configured base food, and
        /// their recipes at the configured crafting station.
        /// </summary>
        private static void Bake(Func<string, GameObject> find)
        {
            // With baking off, no pie items are made, though the plan from Scan stays available.
            if (ModConfig.PiesEnabled == null || !ModConfig.PiesEnabled.Value) return;
            // Covers a forge pass that arrives before any successful Scan.
            if (!Scanned) Scan();
            if (Planned.Count == 0) return;

            // This name is used when the setting is missing.
            string baseName = ModConfig.PieBaseItem?.Value ?? "QueensJam";
            GameObject baseItem = find(baseName);
            if (baseItem == null)
            {
                Log.Warn("Pies: no item named '" + baseName + "' to build pies out of - " +
                    "set Content.PieBaseItem to a food that exists.");
                return;
            }

            string stationName = ModConfig.PieStation?.Value ?? ModConfig.DefaultPieStation;
            // The station is looked for among the forge's own prefabs first, then through the
            // game's lookup.
            GameObject stationPrefab =
                PrefabForge.Find(stationName) ?? find(stationName);
            CraftingStation station = stationPrefab == null
                ? null : stationPrefab.GetComponent<CraftingStation>();

            // Without a station no pie is built at all, since every pie's recipe needs one.
            if (station == null)
            {
                Log.Warn("Pies: no crafting station named '" + stationName + "' - " +
                    "set Content.PieStation to a buildable that has one.");
                return;
            }

            int built = 0;
            foreach (PieRecipe recipe in Planned)
            {
                // Skipping names the forge already holds lets Bake run more than once without
                // duplicates.
                if (PrefabForge.Has(recipe.PrefabName)) continue;

                // Every pie is a clone of the same base item; only its name and the three food
                // values are changed below.
                GameObject prefab = PrefabForge.MakeItem(
                    baseItem, recipe.PrefabName, derived: true);
                if (prefab == null) continue;

                ItemDrop result = prefab.GetComponent<ItemDrop>();
                ItemDrop.ItemData.SharedData shared = result == null ? null : result.m_itemData?.m_shared;
                if (shared != null)
                {
                    shared.m_name = recipe.DisplayName;
                    shared.m_food = recipe.Health;
                    shared.m_foodStamina = recipe.Stamina;
                    shared.m_foodBurnTime = recipe.Duration;
                }

                // A null recipe leaves the pie item built but with no recipe, and it is still
                // counted as built.
                Recipe cook = BuildRecipe(find, recipe, result, station);
                if (cook != null) PrefabForge.AddRecipe(cook);
                built++;
            }

            if (built > 0) Log.Info("Baked " + built + " pie(s).");
        }


        /// <summary>
        /// The recipe that makes a pie from its foods. An ordinary game recipe over
        /// items that already exist, which is all the station has ever wanted.
        /// </summary>
        private static Recipe BuildRecipe(Func<string, GameObject> find, PieRecipe pie,
            ItemDrop result, CraftingStation station)
        {
            // A clone without an ItemDrop gets no recipe.
            if (result == null) return null;

            List<Piece.Requirement> resources = new List<Piece.Requirement>();
            foreach (string ingredient in pie.Ingredients)
            {
                GameObject source = find(ingredient);
                ItemDrop item = source == null ? null : source.GetComponent<ItemDrop>();
                // One missing ingredient drops the whole recipe, not just that one requirement.
                if (item == null)
                {
                    Log.Warn("Pies: '" + pie.DisplayName + "' wants '" + ingredient +
                        "', which is not there any more. Skipping the recipe.");
                    return null; // never crash a game over a detail
                }

                // Takes one of each named ingredient, with m_recover set to true.
                resources.Add(new Piece.Requirement
                {
                    m_resItem = item,
                    m_amount = 1,
                    m_recover = true,
                });
            }

            // Reached only when the pie lists no ingredients at all.
            if (resources.Count == 0) return null;

            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + pie.PrefabName;
            recipe.m_item = result;
            recipe.m_amount = 1;
            recipe.m_enabled = true;
            recipe.m_craftingStation = station;
            // Level 1 is the lowest station level the recipe asks for.
            recipe.m_minStationLevel = 1;
            recipe.m_resources = resources.ToArray();
            return recipe;
        }

    }
}
