/*
 * Checks that the mod's generated content (crops, pantry goods, arsenal items, jerky and steel,
 * auto-stations, fried foods and pies) is present in the game's item database, scene and piece
 * tables, with the values its definition libraries give. Many tests first bring up a game with
 * TheGame.Run and then read prefabs through the lookup helpers at the top. Station tests place a
 * piece with Place, drive its clock with Run or "wait" commands, and then count what is in its
 * container. ModConfig switches are static, so any test that flips one restores it in a finally
 * block. The two StartWith tests instead boot a fresh host on a temporary data folder, so that a
 * [Content] setting is in force from the very first pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Seldenor.Config;
using Seldenor.Content;
using Seldenor.Kitchen;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Content
{
    /// <summary>The content built at start (jobs 49-56), as the game's database and scene hold it.</summary>
    [CleanGame]
    public class ContentTests
    {
        /// <summary>
        /// Reads ObjectDB.instance on every access, so the helpers always see the database of the
        /// game that is running now rather than a cached one.
        /// </summary>
        private static ObjectDB Db => ObjectDB.instance;

        /// <summary>
        /// If the prefab is missing, GetItemPrefab gives null and the chained GetComponent throws,
        /// which fails the test at the lookup.
        /// </summary>
        private static ItemDrop.ItemData.SharedData Shared(string prefab) =>
            Db.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared;

        /// <summary>
        /// Single throws unless exactly one recipe produces the prefab, so a recipe added twice by
        /// repeated database passes fails here as well. Recipes with no m_item are filtered out
        /// before their names are compared.
        /// </summary>
        private static Recipe RecipeFor(string prefab) =>
            Db.m_recipes.Single(r => r.m_item != null && r.m_item.gameObject.name == prefab);

        /// <summary>
        /// Crafting stations are placeable pieces, so they are looked up in the scene's prefab list
        /// and not in the item database.
        /// </summary>
        private static CraftingStation StationOf(string piece) =>
            ZNetScene.instance.GetPrefab(piece).GetComponent<CraftingStation>();

        /// <summary>
        /// Returns the build-piece table carried by a tool item such as Hammer or Cultivator.
        /// </summary>
        private static PieceTable Table(string tool) =>
            Db.GetItemPrefab(tool).GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;

        /// <summary>
        /// Sums stack sizes over every slot that holds the prefab, so three carrots split across
        /// two slots count as 3. Items with no drop prefab are skipped.
        /// </summary>
        private static int Count(Inventory inv, string prefab) =>
            inv.GetAllItems().Where(i => i.m_dropPrefab != null && i.m_dropPrefab.name == prefab).Sum(i => i.m_stack);

        /// <summary>
        /// Reads the chains from the template prefab the forge built, not from a placed copy.
        /// </summary>
        private static List<ConversionDef> ChainsOf(string station) =>
            PrefabForge.Find(station).GetComponent<AutoStation>().Chains;

        /// <summary>Places the piece through the host's spawn line and returns the live copy's driver.</summary>
        private static AutoStation Place(string piece)
        {
            // Snapshots the stations that already exist, so the one the spawn command creates can
            // be picked out afterwards.
            var before = new HashSet<AutoStation>(UnityEngine.Object.FindObjectsOfType<AutoStation>());
            // Checks the spawn output first, so a failed placement is reported by its message
            // rather than by the Single below.
            Assert.Contains("Placed " + piece, TheGame.Run("spawn " + piece));
            // Exactly one new AutoStation must have appeared since the snapshot.
            return UnityEngine.Object.FindObjectsOfType<AutoStation>().Single(a => !before.Contains(a));
        }

        /// <summary>
        /// The station's container inventory serves as both its input and its output.
        /// </summary>
        private static Inventory Box(AutoStation station) => station.GetComponent<Container>().GetInventory();

        /// <summary>Runs the station's first poll (it only stamps the time), then the given game seconds.</summary>
        private static void Run(float seconds)
        {
            // The first wait of 15 s covers the stamping poll, and the second waits one cycle plus
            // a 20 s margin. For a 60 s cycle the second command is "wait 80". Invariant culture
            // keeps a decimal point out of any locale-specific form.
            TheGame.Run("wait 15", "wait " + (seconds + 20f).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // ---------------------------------------------------------------- 49 Crops

        [Fact]
        public void Job49_CropsGiveItemsSeedsSaplingsAndPickables()
        {
            TheGame.Run();
            PieceTable cultivator = Table("Cultivator");
            // Each crop definition is checked against its item, seed, pickable, wild pickable and
            // sapling prefabs.
            foreach (CropDef crop in CropLibrary.All)
            {
                // The definition's Health becomes the item's m_food, and its Duration becomes
                // m_foodBurnTime.
                Assert.Equal(crop.Health, Shared(crop.ItemName).m_food);
                Assert.Equal(crop.Duration, Shared(crop.ItemName).m_foodBurnTime);
                // The equality holds in both directions: a self-seeding crop must have no seed
                // item, and every other crop must have one.
                Assert.Equal(crop.SelfSeeding, Db.GetItemPrefab(crop.SeedName) == null);

                // The cultivated pickable yields the crop item itself.
                GameObject pickable = ZNetScene.instance.GetPrefab(crop.PickableName);
                Assert.Same(Db.GetItemPrefab(crop.ItemName), pickable.GetComponent<Pickable>().m_itemPrefab);
                // The wild pickable instead yields the planting-cost item, so foraging a wild
                // plant gives what is needed to sow it.
                Assert.Same(Db.GetItemPrefab(crop.PlantingCostName),
                    ZNetScene.instance.GetPrefab(crop.WildName).GetComponent<Pickable>().m_itemPrefab);

                GameObject sapling = ZNetScene.instance.GetPrefab(crop.SaplingName);
                Plant plant = sapling.GetComponent<Plant>();
                // A sapling grows into exactly one prefab, which must be the same object as the
                // cultivated pickable.
                Assert.Same(pickable, plant.m_grownPrefabs.Single());
                // Minutes are converted to the seconds Plant uses, so a 5-minute crop has
                // m_growTime 300.
                Assert.Equal(crop.GrowMinutes * 60f, plant.m_growTime);
                Assert.Contains(sapling, cultivator.m_pieces);
                // Sowing costs exactly one requirement, and it must be the planting-cost item.
                Assert.Equal(crop.PlantingCostName, sapling.GetComponent<Piece>().m_resources.Single().m_resItem.gameObject.name);
            }

            // Sowing one spends its seed; picking a grown one gives the crop.
            CropDef beet = CropLibrary.All.First(c => !c.SelfSeeding);
            Inventory inv = TheGame.Player.GetInventory();
            // The seed count is read after spawning, so the check does not depend on what the
            // player already carried.
            TheGame.Run("spawn " + beet.SeedName + " 3");
            int seeds = Count(inv, beet.SeedName);
            // The sapling is spawned as a player placement, which charges its planting cost from
            // the inventory.
            TheGame.Run("spawn " + beet.SaplingName);
            Assert.Equal(seeds - 1, Count(inv, beet.SeedName));

            int crops = Count(inv, beet.ItemName);
            TheGame.Run("spawn " + beet.PickableName, "use " + beet.PickableName);
            // Uses at least one more rather than exactly one, because picking can yield a stack
            // larger than one.
            Assert.True(Count(inv, beet.ItemName) >= crops + 1);
        }

        [Fact]
        public void WildCropsAreSownIntoNewLandOnceAndOnlyWhileEnabled()
        {
            TheGame.Run();
            // Single asserts that the scene has exactly one ZoneSystem.
            ZoneSystem zones = UnityEngine.Object.FindObjectsOfType<ZoneSystem>().Single();
            var wild = new HashSet<string>(CropLibrary.All.Select(c => c.WildName));
            zones.m_vegetation.RemoveAll(v => wild.Contains(v.m_name)); // a world that has not sown them yet

            // Keeps the current setting so the finally block can hand it back to later tests.
            bool was = ModConfig.WildCropsEnabled.Value;
            try
            {
                // Meadows never visited, far ahead: off, nothing is sown; on, the meadow crops grow in each new zone.
                ModConfig.WildCropsEnabled.Value = false;
                // Walks far enough to generate new zones. The output must name no prefab carrying
                // the mod's "nsg_" prefix, and the vegetation list must still hold no wild crop.
                string off = TheGame.Run("walk 700");
                Assert.Contains("New land", off);
                Assert.DoesNotContain("nsg_", off);
                Assert.DoesNotContain(zones.m_vegetation, v => wild.Contains(v.m_name));

                ModConfig.WildCropsEnabled.Value = true;
                // Two separate walks, each of which must reach new land.
                string on = TheGame.Run("walk 64", "walk 64");
                // Each meadow crop is expected to be reported twice, once per walk. The trailing
                // \b stops a longer name that starts with the wild name from being counted.
                foreach (CropDef crop in CropLibrary.All.Where(c => c.WildBiome == Heightmap.Biome.Meadows))
                    Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(on, " x " + crop.WildName + "\\b").Count);

                // Every wild crop appears in the vegetation list exactly once, even though it was
                // enabled only part-way through the test.
                Assert.Equal(wild.Count, zones.m_vegetation.Count(v => wild.Contains(v.m_name)));
                // Each entry must point at the scene's wild prefab, sit in that crop's biome and
                // be enabled.
                foreach (CropDef crop in CropLibrary.All)
                {
                    ZoneSystem.ZoneVegetation veg = zones.m_vegetation.Single(v => v.m_name == crop.WildName);
                    Assert.Same(ZNetScene.instance.GetPrefab(crop.WildName), veg.m_prefab);
                    Assert.Equal(crop.WildBiome, veg.m_biome);
                    Assert.True(veg.m_enable);
                }
            }
            finally
            {
                // Restores the setting even if an assertion above has failed.
                ModConfig.WildCropsEnabled.Value = was;
            }
        }

        // ---------------------------------------------------------------- 50 Pantry

        [Fact]
        public void Job50_PantryItemsHaveRecipesOrStationConversions()
        {
            TheGame.Run();
            // Every pantry definition must have produced an item prefab.
            foreach (PantryDef def in PantryLibrary.All)
                Assert.NotNull(Db.GetItemPrefab(def.Name));

            // Sugar is the pantry item whose recipe is checked: it is made at the cauldron from a
            // single sugarcane requirement.
            Recipe sugar = RecipeFor("nsg_sugar");
            Assert.Same(StationOf("piece_cauldron"), sugar.m_craftingStation);
            Assert.Equal("nsg_sugarcane", sugar.m_resources.Single().m_resItem.gameObject.name);

            // Each mill, oven and barrel chain is a row on that station's own conversion list.
            foreach (ConversionDef chain in PantryLibrary.Chains())
            {
                // The chain's station is looked up as a scene piece.
                GameObject station = ZNetScene.instance.GetPrefab(chain.Station);
                // Gathers the (from, to) rows of whichever Smelter, CookingStation and Fermenter
                // components the station has.
                var rows = new List<(ItemDrop, ItemDrop)>();
                if (station.GetComponent<Smelter>() != null)
                    rows.AddRange(station.GetComponent<Smelter>().m_conversion.Select(c => (c.m_from, c.m_to)));
                if (station.GetComponent<CookingStation>() != null)
                    rows.AddRange(station.GetComponent<CookingStation>().m_conversion.Select(c => (c.m_from, c.m_to)));
                if (station.GetComponent<Fermenter>() != null)
                    rows.AddRange(station.GetComponent<Fermenter>().m_conversion.Select(c => (c.m_from, c.m_to)));
                // Single requires exactly one matching row, so a chain registered twice fails as
                // well as one that is missing.
                Assert.Single(rows, r => r.Item1.gameObject.name == chain.From && r.Item2.gameObject.name == chain.To);
            }
        }

        // ---------------------------------------------------------------- 51 Arsenal

        [Fact]
        public void Job51_ArsenalSixItemsAreCraftedAtTheirStations()
        {
            TheGame.Run();
            // The arsenal builder must report that six items were built.
            Assert.Equal(6, Arsenal.BuiltCount);
            foreach (ArsenalDef def in ArsenalLibrary.All)
            {
                // Each arsenal recipe produces the prefab named "nsg_" plus the definition's key.
                Recipe recipe = RecipeFor("nsg_" + def.Key);
                // Cost items are compared as ordered arrays, so a reordered cost list also fails.
                Assert.Equal(def.CostItems, recipe.m_resources.Select(r => r.m_resItem.gameObject.name).ToArray());
                // A definition with no station skips the station check.
                if (def.Station != null) Assert.Same(StationOf(def.Station), recipe.m_craftingStation);
            }

            // The mail pieces are forged at the game's forge (made in the main menu's pass, with no
            // scene, they get it from the world's), and wear their armour.
            Assert.Same(StationOf("forge"), RecipeFor("nsg_chainmail_apron").m_craftingStation);
            Assert.Equal(ArsenalLibrary.Find("chainmail_apron").Armour, Shared("nsg_chainmail_apron").m_armor);
        }

        // ---------------------------------------------------------------- 52 Smoke hook, Nordic Steel, jerky

        [Fact]
        public void Job52_SmokeHookTurnsMeatIntoJerkyAndSteelIsForged()
        {
            // Jerky made in the main menu's database pass reaches the world's scene.
            Assert.Contains("Added 1 x NSG_Jerky_CookedMeat", TheGame.Run("spawn NSG_Jerky_CookedMeat"));
            // Nordic Steel is made at the forge from 2 Iron and 4 BoneFragments, and the pairs are
            // compared in this order.
            Recipe steel = RecipeFor(SmokeHook.SteelName);
            Assert.Same(StationOf("forge"), steel.m_craftingStation);
            Assert.Equal(new[] { ("Iron", 2), ("BoneFragments", 4) },
                steel.m_resources.Select(r => (r.m_resItem.gameObject.name, r.m_amount)).ToArray());

            // A hung meat keeps less food for much longer.
            var meat = Jerky.All.First(m => m.PrefabName == "CookedMeat");
            // The jerky prefab name is derived from the meat definition, not written out here.
            string jerky = Jerky.NameFor(meat);
            Assert.True(Shared(jerky).m_food < Shared("CookedMeat").m_food);
            Assert.True(Shared(jerky).m_foodBurnTime > Shared("CookedMeat").m_foodBurnTime);

            // Places the smoke hook so its live copy and container can be driven.
            AutoStation hook = Place(SmokeHook.HookName);
            Inventory box = Box(hook);
            // The hook's container is a 2 by 2 grid.
            Assert.Equal((2, 2), (box.m_width, box.m_height));
            // Two cooked meats are added straight into the box, without going through the player.
            box.AddItem(Db.GetItemPrefab("CookedMeat"), 2);
            // One cycle is run, which should use exactly one meat.
            Run(hook.SecondsPerCycle);

            // One of the two meats remains after that cycle.
            Assert.Equal(1, Count(box, "CookedMeat"));
            // The one meat that was used produced a stone-tier output stack of jerky.
            Assert.Equal(StationTiers.OutputStack(StationTier.Stone), Count(box, jerky));

            // Jerky hangs in the bottom row, so a fish put in afterwards takes the top row and is smoked too.
            Assert.All(box.GetAllItems().Where(i => i.m_dropPrefab.name == jerky), i => Assert.Equal(1, i.m_gridPos.y));
            // The fish is put in through player commands, and the test waits two full cycles plus
            // a 30 s margin before checking.
            TheGame.Run("spawn FishCooked", "put FishCooked", "wait " + (2 * hook.SecondsPerCycle + 30f).ToString(System.Globalization.CultureInfo.InvariantCulture));
            // The fish has been used up.
            Assert.Equal(0, Count(box, "FishCooked"));
            // The fish also gives a stone-tier stack of its own jerky.
            Assert.Equal(StationTiers.OutputStack(StationTier.Stone), Count(box, Jerky.NameFor(Jerky.All.First(m => m.PrefabName == "FishCooked"))));
        }

        // ---------------------------------------------------------------- 53 Stations

        [Fact]
        public void Job53_APlacedStationTurnsWhatIsPutInItIntoItsTiersStack()
        {
            // Places an iron-tier animal hovel.
            AutoStation hovel = Place("nsg_station_animalhovel_iron");
            // Spawns three carrots to the player and puts all three into the placed station.
            TheGame.Run("spawn Carrot 3", "put Carrot 3");
            Run(hovel.SecondsPerCycle);
            // One cycle uses a single carrot, leaving two.
            Assert.Equal(2, Count(Box(hovel), "Carrot"));
            Assert.Equal(3, Count(Box(hovel), "RawMeat")); // iron makes a stack of 3
        }

        [Fact]
        public void StationTiersScaleOutputAndCostNotSpeedRunOneChainACycleCatchUpAtMostTwelveAndAdoptOnce()
        {
            TheGame.Run();
            PieceTable hammer = Table("Hammer");
            // There are 28 tiered pieces in all. With the four tiers listed at the output-stack
            // check below, that is seven station definitions.
            Assert.Equal(28, AutoStationLibrary.All.Count * StationTiers.Count);
            foreach (AutoStationDef def in AutoStationLibrary.All)
                foreach (StationTier tier in Enum.GetValues(typeof(StationTier)))
                {
                    // Each definition has one piece per tier, named by NameFor, and each must be
                    // buildable from the Hammer.
                    GameObject piece = ZNetScene.instance.GetPrefab(def.NameFor(tier));
                    Assert.Contains(piece, hammer.m_pieces);
                    Assert.Equal(def.DisplayFor(tier), piece.GetComponent<Piece>().m_name);
                    Assert.Equal(tier, piece.GetComponent<AutoStation>().Tier);
                    // Every tier keeps the definition's own cycle time, so tiers do not change
                    // speed.
                    Assert.Equal(def.SecondsPerCycle, piece.GetComponent<AutoStation>().SecondsPerCycle);
                    // Costs are checked only for the fishfarm.
                    if (def.Key != "fishfarm") continue;
                    Piece.Requirement[] cost = piece.GetComponent<Piece>().m_resources;
                    for (int i = 0; i < def.CostItems.Length; i++)
                        Assert.Equal(def.CostAmounts[i] * (1 + (int)tier),
                            cost.Single(r => r.m_resItem.gameObject.name == def.CostItems[i]).m_amount);
                }
            // The Nordic Steel fishfarm also costs Nordic Steel, with a base of 5 scaled by the
            // same factor.
            Assert.Contains(ZNetScene.instance.GetPrefab(AutoStationLibrary.Find("fishfarm").NameFor(StationTier.NordicSteel)).GetComponent<Piece>().m_resources,
                r => r.m_resItem.gameObject.name == SmokeHook.SteelName && r.m_amount == 5 * (1 + (int)StationTier.NordicSteel));
            // Output stacks in enum order are 1, 2, 3 and 5.
            Assert.Equal(new[] { 1, 2, 3, 5 }, Enum.GetValues(typeof(StationTier)).Cast<StationTier>().Select(StationTiers.OutputStack));

            AutoStation hovel = Place("nsg_station_animalhovel_stone");
            Inventory box = Box(hovel);
            // Nothing in the inputs: time passes, nothing is made.
            Run(hovel.SecondsPerCycle);
            // An empty input yields an empty box.
            Assert.Empty(box.GetAllItems());

            // One chain per cycle: the first listed chain takes the cycle, the second waits.
            TheGame.Run("spawn Carrot 20", "spawn Turnip", "put Carrot 20", "put Turnip",
                "wait " + (hovel.SecondsPerCycle + 10f).ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Exactly one carrot was used during the cycle.
            Assert.Equal(19, Count(box, "Carrot"));
            // The turnip, second in line, is untouched.
            Assert.Equal(1, Count(box, "Turnip"));
            // The stone tier makes a stack of 1 from that one carrot.
            Assert.Equal(1, Count(box, "RawMeat"));

            // A week away is capped at twelve cycles.
            ZDO zdo = hovel.GetComponent<ZNetView>().GetZDO();
            // Moves the stored last-cycle stamp seven days back in ticks, so the next poll sees
            // far more than twelve cycles as owed.
            zdo.Set(AutoStation.LastCycleKey, zdo.GetLong(AutoStation.LastCycleKey, 0L) - TimeSpan.FromDays(7).Ticks);
            // The wait is short, so any catch-up comes only from the rewound stamp.
            TheGame.Run("wait 11");
            // Twelve catch-up cycles take the box from 19 carrots to 7 and from 1 RawMeat to 13.
            Assert.Equal(19 - 12, Count(box, "Carrot"));
            Assert.Equal(1 + 12, Count(box, "RawMeat"));

            // Later database passes follow the chains without counting adoptions twice.
            int adopted = Stations.AdoptedChains;
            // Runs another database pass over a world that is already set up.
            Db.UpdateRegisters();
            Assert.Equal(adopted, Stations.AdoptedChains);
            // The adoption counter must equal the number of chains marked "adopted" across every
            // tier of every definition that adopts chains.
            Assert.Equal(adopted, AutoStationLibrary.All.Where(d => d.Adopts != null)
                .SelectMany(d => Enum.GetValues(typeof(StationTier)).Cast<StationTier>().Select(d.NameFor))
                .Sum(n => ChainsOf(n).Count(c => c.Note == "adopted")));
            // The brews the pantry adds to the fermenter reach the Mead Masher.
            Assert.Contains(ChainsOf("nsg_station_meadmasher_stone"),
                c => c.From == "nsg_red_brew_base" && c.To == "nsg_red_brew");
            // Hydroponics grows every crop from what it is planted with.
            Assert.Equal(CropLibrary.All.Select(c => (c.PlantingCostName, c.ItemName)),
                ChainsOf("nsg_station_hydroponics_bronze").Select(c => (c.From, c.To)));
        }

        // ---------------------------------------------------------------- 54 Deep fryer

        [Fact]
        public void Job54_DeepFryerBasinFriesWhatThePlanMade()
        {
            // Fried meat made in an earlier pass must be spawnable in the world.
            Assert.Contains("Added 1 x NSG_Fried_CookedMeat", TheGame.Run("spawn NSG_Fried_CookedMeat"));
            // Every planned fry result was built.
            Assert.Equal(Fryer.Count, Fryer.BuiltCount);
            // The stone deep fryer's chains match the fry plan, pair by pair and in order.
            Assert.Equal(Fryer.Results.Select(r => (r.SourceName, r.PrefabName)),
                ChainsOf("nsg_station_deepfryer_stone").Select(c => (c.From, c.To)));

            FryResult bread = Fryer.For("Bread");
            ItemDrop.ItemData.SharedData raw = Shared("Bread"), fried = Shared(bread.PrefabName);
            // Fried food is raw food times 1.35, stamina likewise, and burn time is raw times 0.7,
            // while eitr is unchanged. Precision 0 rounds both sides to whole numbers, so raw food
            // 20 must fry to 27.
            Assert.Equal(raw.m_food * 1.35f, fried.m_food, 0);
            Assert.Equal(raw.m_foodStamina * 1.35f, fried.m_foodStamina, 0);
            Assert.Equal(raw.m_foodBurnTime * 0.7f, fried.m_foodBurnTime, 0);
            Assert.Equal(raw.m_foodEitr, fried.m_foodEitr);

            // A bronze basin is used, so its output is the bronze stack.
            AutoStation basin = Place("nsg_station_deepfryer_bronze");
            Inventory box = Box(basin);
            box.AddItem(Db.GetItemPrefab("Bread"), 1);
            // One cycle should fry the single loaf.
            Run(basin.SecondsPerCycle);

            Assert.Equal(0, Count(box, "Bread"));
            // The one loaf gave a bronze-tier stack of fried bread.
            Assert.Equal(StationTiers.OutputStack(StationTier.Bronze), Count(box, bread.PrefabName));
        }

        [Fact]
        public void FryerAndJerkyLeaveOutWhatTheyShould()
        {
            TheGame.Run();
            // The mod's own crops fry; its other makings do not, and nothing already fried is planned.
            Assert.NotNull(Fryer.For(CropLibrary.All.First().ItemName));
            // No planned result starts from an item whose name already carries the fry prefix.
            Assert.DoesNotContain(Fryer.Results, r => r.SourceName.StartsWith(FryGenerator.Prefix, StringComparison.Ordinal));

            // SkippedMeats maps each excluded prefab to the reason it was left out.
            Assert.Equal("this mod made it", Jerky.SkippedMeats["nsg_boarvine"]);
            Assert.Equal("a prepared dish, or already preserved", Jerky.SkippedMeats["BoarJerky"]);
            // A skipped meat does not appear in the jerky list.
            Assert.DoesNotContain(Jerky.All, m => m.PrefabName == "BoarJerky");
            // The hook's chains produce exactly the jerky names, in the same order as Jerky.All.
            Assert.Equal(Jerky.All.Select(Jerky.NameFor), ChainsOf(SmokeHook.HookName).Select(c => c.To));
        }

        // ---------------------------------------------------------------- 55 Pie counter and pies

        // Job 55: with Content.Pies on at the start, a pie and the Pie Counter are in the world.
        [Fact]
        public void Job55_PiesTurnedOnAtTheStartCanBeHadAndTheCounterBuilt()
        {
            // Boots a host with Pies already on, spawns the pie, places the counter and quits,
            // returning everything the host printed.
            string output = StartWith("Pies = true", "spawn NSG_Pie_CookedMeat_Carrot", "spawn " + PieCounter.Name, "quit");
            Assert.Contains("Added 1 x NSG_Pie_CookedMeat_Carrot to the inventory.", output);
            Assert.Contains("Placed " + PieCounter.Name + ".", output);
        }

        [Fact]
        public void PiesAreBakedAtThePieCounterOnceTurnedOn()
        {
            TheGame.Run();
            // Keeps the setting so it can be restored for other tests.
            bool was = ModConfig.PiesEnabled.Value;
            try
            {
                ModConfig.PiesEnabled.Value = true;
                // Two database passes with Pies on. RecipeFor's Single below then checks that each
                // pie recipe exists only once after both.
                Db.UpdateRegisters();
                Db.UpdateRegisters();
            }
            finally
            {
                // Restores the setting. The prefabs and recipes made above stay for the checks
                // that follow.
                ModConfig.PiesEnabled.Value = was;
            }

            // The counter is fetched from the forge's own list of built prefabs.
            GameObject counter = PrefabForge.Find(PieCounter.Name);
            Assert.Equal(PieCounter.Display, counter.GetComponent<CraftingStation>().m_name);
            // The counter must be on the Hammer's piece list.
            Assert.Contains(counter, PrefabForge.PiecesFor(PrefabForge.Hammer));
            // The counter costs 10 Wood and 4 Stone, in that order.
            Assert.Equal(new[] { ("Wood", 10), ("Stone", 4) },
                counter.GetComponent<Piece>().m_resources.Select(r => (r.m_resItem.gameObject.name, r.m_amount)).ToArray());

            // An empty recipe list would let the loop below pass without checking anything, so it
            // is ruled out first.
            Assert.NotEmpty(Pies.Recipes);
            foreach (PieRecipe pie in Pies.Recipes)
            {
                Recipe recipe = RecipeFor(pie.PrefabName);
                Assert.Same(counter.GetComponent<CraftingStation>(), recipe.m_craftingStation);
                // Ingredients are compared in order, and each pie's health becomes the item's
                // m_food.
                Assert.Equal(pie.Ingredients, recipe.m_resources.Select(r => r.m_resItem.gameObject.name));
                Assert.Equal(pie.Health, Shared(pie.PrefabName).m_food);
            }
        }

        // ---------------------------------------------------------------- 56 Bakery

        [Fact]
        public void Job56_BakeryOnAtTheStartGivesThePieItsRecipeAtTheCounter()
        {
            // Boots with Bakery on, places the bakery counter, gives two raspberries and crafts
            // the pie at the counter.
            string output = StartWith("Bakery = true", "spawn nsg_bakery_counter", "spawn Raspberry 2", "craft nsg_raspberry_pie", "quit");
            // The main menu's pass makes the pie before the counter; the world's pass gives it its recipe, once.
            Assert.Single(Regex.Matches(output, Regex.Escape("Bakery: made 'nsg_raspberry_pie' from 'QueensJam', crafted at the counter.")));
            // The crafting shows the player the top-left message.
            Assert.Contains("[TopLeft] Crafted Raspberry Pie x1", output);
            // The log line records the spend and the gain, and the regex accepts any distance to
            // the counter.
            Assert.Matches(@"Crafted nsg_raspberry_pie at nsg_bakery_counter\(Clone\) [\d.]+ m away: -1 Raspberry, \+1 nsg_raspberry_pie", output);
        }

        /// <summary>A host start on a new data folder whose config has this [Content] setting; what it printed.</summary>
        private static string StartWith(string setting, params string[] lines)
        {
            // A folder unique to each call, so repeated or parallel runs never share a config.
            string dir = Path.Combine(Path.GetTempPath(), "seldenor-content-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "config"));
            // The config holds only the [Content] section with the one given setting.
            File.WriteAllText(Path.Combine(dir, "config", "brasarex.seldenor.cfg"), "[Content]\n" + setting + "\n");
            try
            {
                // RunHost returns what the host printed while running the given lines.
                return Start.StartTests.RunHost(dir, lines);
            }
            finally
            {
                // Deletes the whole folder recursively, even when the host run threw.
                Directory.Delete(dir, true);
            }
        }
    }
}
