/*
 * Builds every crop in CropLibrary from vanilla donor prefabs: a food item, an optional seed item,
 * a pickable plant, a plantable sapling and a wild pickable, each cloned through PrefabForge and
 * recoloured. Arm registers Build with ForgePatches, which calls it each time the game's prefab or
 * item tables are populated, so Build can run several times; the Built list makes repeat runs skip
 * finished crops. A crop whose donor is missing, or whose build throws, is recorded once in
 * Refused while the rest keep building, and a later success removes that record. Within a crop,
 * the item and seed exist before the pickable that yields them, and the pickable exists before the
 * sapling that grows into it.
 */
using System;
using System.Collections.Generic;
using Seldenor.Kitchen;
using Seldenor.Safety;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Content
{
    /// <summary>
    /// The crops, assembled from vanilla donors.
    ///
    /// Every donor is resolved by name that can miss, so the worst case on a
    /// server missing a piece is one crop without that piece and the others
    /// built normally.
    /// </summary>
    internal static class Crops
    {
        /// <summary>What the library built, for the report.</summary>
        internal static IEnumerable<string> BuiltKeys { get { return Built; } }

        /// <summary>Crop key to the reason it was not built, for the frame.</summary>
        internal static IReadOnlyDictionary<string, string> RefusedKeys { get { return Refused; } }

        internal static int BuiltCount { get { return Built.Count; } }

        /// <summary>
        /// Every vanilla name the library borrows.
        /// </summary>
        internal static IEnumerable<string> DonorAssets
        {
            get
            {
                // Deduplicated in first-seen order across all crops and rebuilt on every read. A
                // null SeedSource is dropped, so a self-seeding crop contributes three names.
                var seen = new List<string>();
                foreach (var crop in CropLibrary.All)
                {
                    Add(seen, crop.SaplingSource);
                    Add(seen, crop.PickableSource);
                    Add(seen, crop.ItemSource);
                    Add(seen, crop.SeedSource);
                }

                return seen;
            }
        }

        private static void Add(List<string> into, string name)
        {
            if (!string.IsNullOrEmpty(name) && !into.Contains(name))
            {
                into.Add(name);
            }
        }

        /// <summary>
        /// Registering the same method group again is ignored, because Register checks Contains and
        /// delegates for the same static method compare equal. Every crop is declared to
        /// FryGenerator here, including crops that later fail to build.
        /// </summary>
        internal static void Arm()
        {
            ForgePatches.Register(Build);

            // Declared fryable, so the fryer will take this crop at all.
            foreach (var crop in CropLibrary.All)
            {
                FryGenerator.DeclareIngredient(crop.ItemName);
            }
        }

        /// <summary>
        /// Build every crop the donors allow.
        ///
        /// Each crop is built independently: one that will not build costs
        /// exactly one crop, and the rest are still built.
        /// </summary>
        private static void Build(Func<string, GameObject> find)
        {
            // Crops are skipped entirely when the CropsEnabled setting is missing or false.
            // Nothing is refused or logged, so RefusedKeys stays empty.
            if (Config.ModConfig.CropsEnabled == null || !Config.ModConfig.CropsEnabled.Value)
            {
                return;
            }

            foreach (var crop in CropLibrary.All)
            {
                // Per-crop try/catch: a throw costs only this crop, and the loop moves on to the
                // next.
                try
                {
                    BuildOne(crop, find);
                }
                catch (Exception ex)
                {
                    Refuse(crop, "threw while building: " + ex.Message);
                    Log.Error("Crop '" + crop.Key + "' failed: " + ex);
                }
            }
        }

        private static void BuildOne(CropDef crop, Func<string, GameObject> find)
        {
            // Makes Build idempotent across the repeated ForgePatches passes, so a crop already
            // built is never cloned again.
            if (Built.Contains(crop.Key))
            {
                return;
            }

            // Every donor by its own name, and every refusal names which.
            var itemDonor = find(crop.ItemSource);
            if (itemDonor == null)
            {
                Refuse(crop, crop.ItemSource);
                return;
            }

            // When the forge returns null, the crop is left out of both Built and Refused, so the
            // next Build pass tries it again.
            var item = PrefabForge.MakeItem(itemDonor, crop.ItemName, derived: false);
            if (item == null)
            {
                return;
            }

            // The food is named, tinted and given stats before anything references it, because the
            // pickable and the wild patch point at this same object.
            DressFood(item, crop);

            GameObject seed = null;
            // A separate seed is built only when SeedSource is set. A missing seed donor refuses
            // the whole crop, even though the food item was already forged.
            if (!crop.SelfSeeding)
            {
                var seedDonor = find(crop.SeedSource);
                if (seedDonor == null)
                {
                    Refuse(crop, crop.SeedSource);
                    return;
                }

                seed = PrefabForge.MakeItem(seedDonor, crop.SeedName, derived: false);
                if (seed == null)
                {
                    return;
                }

                // The seed gets its own display name, description and tint, but no food stats.
                Name(seed, crop.SeedDisplay, "Plant these. " + crop.Blurb);
                Tinting.Dress(seed, crop.Tint, 1f, crop.SeedName);
            }

            var pickableDonor = find(crop.PickableSource);
            if (pickableDonor == null)
            {
                Refuse(crop, crop.PickableSource);
                return;
            }

            // The cultivated pickable always yields the crop item, never the seed.
            var pickable = PrefabForge.Make(pickableDonor, crop.PickableName, derived: false);
            if (pickable == null)
            {
                return;
            }

            DressPickable(pickable, crop, item, wild: false);

            var saplingDonor = find(crop.SaplingSource);
            if (saplingDonor == null)
            {
                Refuse(crop, crop.SaplingSource);
                return;
            }

            var sapling = PrefabForge.MakePiece(
                saplingDonor, crop.SaplingName,
                false, PrefabForge.Cultivator);
            if (sapling == null)
            {
                return;
            }

            // The sapling grows into the pickable built above, and its planting cost is set there.
            DressSapling(sapling, crop, pickable, find);

            // The wild patch gives what its crop plants: the seed when there
            // is one, the crop itself when there is not.
            var wild = PrefabForge.Make(pickableDonor, crop.WildName, derived: false);
            // The wild patch reuses the same pickable donor. A null here does not stop the crop:
            // it still counts as built, just without a wild patch.
            if (wild != null)
            {
                DressPickable(wild, crop, crop.SelfSeeding ? item : seed, wild: true);
            }

            // Reached only when the item, any seed, the pickable and the sapling all came back
            // non-null. The crop then leaves Refused, in case an earlier pass had refused it.
            Built.Add(crop.Key);
            Refused.Remove(crop.Key);
        }

        /// <summary>
        /// Written down rather than only logged, so the frame can show it.
        /// </summary>
        private static void Refuse(CropDef crop, string missing)
        {
            // Keyed by crop Key, so only the first missing donor per crop is kept and logged.
            if (Refused.ContainsKey(crop.Key))
            {
                return;
            }

            Refused[crop.Key] = missing;
            Log.Warn("Crop '" + crop.Display + "' skipped: no prefab named '" + missing
                + "'. Everything else still builds.");
        }

        /// <summary>
        /// Give the clone its own name and description on its shared item data.
        /// </summary>
        private static void Name(GameObject go, string display, string description)
        {
            // Null-checked at every link, so a clone without an ItemDrop or shared data is left
            // unnamed.
            var drop = go == null ? null : go.GetComponent<ItemDrop>();
            var shared = drop == null || drop.m_itemData == null ? null : drop.m_itemData.m_shared;
            if (shared == null)
            {
                return;
            }

            // If the clone still shared its donor's SharedData object, these writes would reach
            // the donor as well.
            shared.m_name = display;
            shared.m_description = description;
        }

        private static void DressFood(GameObject item, CropDef crop)
        {
            Name(item, crop.Display, crop.Blurb);
            Tinting.Dress(item, crop.Tint, 1f, crop.ItemName);

            // Food stats live on the item's shared data.
            var drop = item.GetComponent<ItemDrop>();
            var shared = drop == null || drop.m_itemData == null ? null : drop.m_itemData.m_shared;
            if (shared == null)
            {
                return;
            }

            // Straight copies: the beet gets 16 health, 10 stamina, 0 eitr, a burn time of 1500
            // and regen 2.
            shared.m_food = crop.Health;
            shared.m_foodStamina = crop.Stamina;
            shared.m_foodEitr = crop.Eitr;
            shared.m_foodBurnTime = crop.Duration;
            shared.m_foodRegen = crop.Regen;
        }

        private static void DressPickable(GameObject go, CropDef crop, GameObject gives, bool wild)
        {
            // Tinting happens at the crop's Scale and before the Pickable check, so even a clone
            // without a Pickable is recoloured.
            Tinting.Dress(go, crop.Tint, crop.Scale, go.name);

            var pickable = go.GetComponent<Pickable>();
            if (pickable == null)
            {
                Log.Warn("'" + go.name + "' has no Pickable - '" + crop.PickableSource + "' is not the prefab this expected.");
                return;
            }

            // When gives is null or lacks an ItemDrop, the donor's own yield is kept. For a wild
            // patch of a seeded crop, gives is the seed.
            if (gives != null)
            {
                var giveDrop = gives.GetComponent<ItemDrop>();
                if (giveDrop != null)
                {
                    pickable.m_itemPrefab = giveDrop.gameObject;
                }
            }

            // Wild patches are labelled with SeedDisplay, for example "Beet Seeds" for a seeded
            // crop and plain "Wheat" for a self-seeding one. Every pick yields one item.
            pickable.m_overrideName = wild ? crop.SeedDisplay : crop.Display;
            pickable.m_amount = 1;
            // Only a donor respawn time of zero or less is replaced with 600 minutes; a positive
            // donor value is kept.
            if (wild && pickable.m_respawnTimeMinutes <= 0f)
            {
                // A wild patch that never comes back would read as a broken crop.
                pickable.m_respawnTimeMinutes = 600f;
            }
        }

        private static void DressSapling(
            GameObject sapling, CropDef crop, GameObject grown, Func<string, GameObject> find)
        {
            Tinting.Dress(sapling, crop.Tint, crop.Scale, crop.SaplingName);

            // A missing Plant only warns; the Piece setup below still runs.
            var plant = sapling.GetComponent<Plant>();
            if (plant == null)
            {
                Log.Warn("'" + crop.SaplingName + "' has no Plant component - '"
                    + crop.SaplingSource + "' is not the prefab this expected.");
            }
            else
            {
                plant.m_name = crop.Display;
                // Growing yields exactly this crop's pickable.
                plant.m_grownPrefabs = new[] { grown };

                // Minutes to seconds.
                plant.m_growTime = crop.GrowMinutes * 60f;
                // The maximum is 1.35 times the base: GrowMinutes 2400 gives 144000 s to 194400 s.
                plant.m_growTimeMax = crop.GrowMinutes * 60f * 1.35f;
            }

            var piece = sapling.GetComponent<Piece>();
            if (piece == null)
            {
                Log.Warn("'" + crop.SaplingName + "' has no Piece - it cannot be planted.");
                return;
            }

            piece.m_name = crop.Display;
            piece.m_description = crop.Blurb;
            // Forced on, whatever the donor had.
            piece.m_enabled = true;

            // The seed - or the crop itself when there is none - costs to
            // plant, and is not given back.
            var cost = PrefabForge.Cost(n => PrefabForge.Find(n) ?? find(n), crop.PlantingCostName, 1);
            // An empty cost leaves m_resources as the clone already had it. Otherwise the single
            // cost entry is marked not recoverable.
            if (cost.Length > 0)
            {
                cost[0].m_recover = false;
                piece.m_resources = cost;
            }
        }

        /// <summary>Tests only.</summary>
        internal static void ResetForTests()
        {
            // Clears the static build record, which otherwise persists across every Build pass.
            Built.Clear();
            Refused.Clear();
        }

        /// <summary>
        /// Built is a List, so Contains is a linear scan over at most the library's crops.
        /// </summary>
        private static readonly List<string> Built = new List<string>();
        private static readonly Dictionary<string, string> Refused =
            new Dictionary<string, string>(StringComparer.Ordinal);
    }
}
