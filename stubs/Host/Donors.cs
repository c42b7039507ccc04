// The host's stand-in for the game's own prefabs: the donor items, pieces, plants, trees, rocks and status effects the content clones, and its vegetation table.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    internal static class Donors
    {
        /// <summary>A hidden holder, so donors stay out of the live scene.</summary>
        private static GameObject s_root;

        private static GameObject Make(string name)
        {
            if (s_root == null)
            {
                s_root = new GameObject("_prefabs");
                s_root.SetActive(false);
            }
            var go = new GameObject(name);
            go.transform.SetParent(s_root.transform, false);
            var material = new Material(null);
            material.SetColor("_Color", Color.white);
            go.AddComponent<Renderer>().sharedMaterials = new[] { material };
            return go;
        }

        internal static GameObject Item(string name, ItemDrop.ItemData.ItemType type, float weight = 1f, int stack = 50)
        {
            var go = Make(name);
            var drop = go.AddComponent<ItemDrop>();
            var shared = drop.m_itemData.m_shared;
            shared.m_name = name;
            shared.m_itemType = type;
            shared.m_weight = weight;
            shared.m_maxStackSize = stack;
            drop.m_itemData.m_dropPrefab = go;
            return go;
        }

        private static GameObject Food(string name, float hp, float stamina, float burn, float regen)
        {
            var go = Item(name, ItemDrop.ItemData.ItemType.Consumable, 0.5f, 10);
            var s = go.GetComponent<ItemDrop>().m_itemData.m_shared;
            s.m_food = hp;
            s.m_foodStamina = stamina;
            s.m_foodBurnTime = burn;
            s.m_foodRegen = regen;
            return go;
        }

        private static GameObject Weapon(string name, ItemDrop.ItemData.ItemType type, Skills.SkillType skill,
            float slash, float blunt, float pierce, string animation, float chop = 0f, float pickaxe = 0f)
        {
            var go = Item(name, type, 1.5f, 1);
            var s = go.GetComponent<ItemDrop>().m_itemData.m_shared;
            s.m_skillType = skill;
            s.m_damages.m_slash = slash;
            s.m_damages.m_blunt = blunt;
            s.m_damages.m_pierce = pierce;
            s.m_damages.m_chop = chop;
            s.m_damages.m_pickaxe = pickaxe;
            s.m_useDurability = true;
            s.m_blockPower = 10f;
            s.m_deflectionForce = 20f;
            s.m_attack.m_attackAnimation = animation;
            return go;
        }

        private static GameObject Armour(string name, ItemDrop.ItemData.ItemType type, float armor)
        {
            var go = Item(name, type, 5f, 1);
            var s = go.GetComponent<ItemDrop>().m_itemData.m_shared;
            s.m_armor = armor;
            s.m_useDurability = true;
            return go;
        }

        private static GameObject Piece(string name, string station)
        {
            var go = Make(name);
            go.AddComponent<ZNetView>();
            // No build cost is set on these pieces, whereas the game's pieces list the resources
            // they need.
            var piece = go.AddComponent<Piece>();
            piece.m_name = name;
            if (station != null)
            {
                go.AddComponent<CraftingStation>().m_name = station;
            }
            return go;
        }

        /// <summary>The items of the object database: materials, foods, weapons, armour and the hammer.</summary>
        internal static List<GameObject> Items()
        {
            var T = typeof(ItemDrop.ItemData.ItemType);
            var items = new List<GameObject>();
            foreach (string m in new[] { "Wood", "FineWood", "Stone", "Resin", "Flint", "LeatherScraps", "DeerHide",
                "Bronze", "Iron", "Copper", "Tin", "Barley", "BarleyFlour", "Flax", "Thistle", "Dandelion",
                "CarrotSeeds", "OnionSeeds", "TurnipSeeds", "FishingBait", "Coal", "BoneFragments", "Honey", "BloodBag", "Entrails" })
            {
                items.Add(Item(m, ItemDrop.ItemData.ItemType.Material));
            }
            items.Add(Food("Raspberry", 7, 20, 600, 1));
            items.Add(Food("Blueberries", 8, 25, 600, 1));
            items.Add(Food("Carrot", 10, 32, 900, 1));
            items.Add(Food("Onion", 13, 40, 900, 1));
            items.Add(Food("Turnip", 18, 55, 900, 1));
            items.Add(Food("Mushroom", 15, 15, 900, 1));
            items.Add(Food("QueensJam", 14, 40, 1200, 2));
            items.Add(Food("Bread", 23, 70, 1500, 2));
            items.Add(Food("RawMeat", 0, 0, 0, 0));
            items.Add(Food("FishRaw", 0, 0, 0, 0));
            items.Add(Food("CookedMeat", 30, 10, 1200, 2));
            items.Add(Food("FishCooked", 45, 15, 1200, 2));
            items.Add(Food("NeckTailGrilled", 25, 8, 1200, 2));
            items.Add(Food("BoarJerky", 23, 23, 1800, 2));
            items.Add(Food("MeadBaseTasty", 0, 0, 0, 0));
            items.Add(Food("MeadTasty", 0, 80, 600, 0));
            items.Add(Food("MeadBaseHealthMinor", 0, 0, 0, 0));
            items.Add(Food("MeadHealthMinor", 50, 0, 120, 0));
            items.Add(Weapon("Club", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Clubs, 0, 12, 0, "swing_axe"));
            items.Add(Weapon("AxeStone", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Axes, 15, 0, 0, "swing_axe", chop: 20));
            items.Add(Weapon("SwordBronze", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Swords, 35, 0, 0, "swing_longsword"));
            items.Add(Weapon("KnifeCopper", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Knives, 12, 0, 12, "knife_stab"));
            var spear = Weapon("SpearBronze", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Spears, 0, 0, 35, "spear_poke");
            spear.GetComponent<ItemDrop>().m_itemData.m_shared.m_secondaryAttack.m_attackType = Attack.AttackType.Projectile;
            spear.GetComponent<ItemDrop>().m_itemData.m_shared.m_secondaryAttack.m_attackAnimation = "spear_throw";
            items.Add(spear);
            items.Add(Weapon("MaceBronze", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Clubs, 0, 35, 0, "swing_axe"));
            items.Add(Weapon("Sledge", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Clubs, 0, 60, 0, "swing_sledge"));
            items.Add(Weapon("Battleaxe", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Axes, 60, 0, 0, "battleaxe_attack", chop: 60));
            items.Add(Weapon("AtgeirBronze", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Polearms, 0, 0, 40, "atgeir_attack"));
            items.Add(Weapon("PickaxeAntler", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Pickaxes, 0, 0, 15, "swing_pickaxe", pickaxe: 20));
            items.Add(Weapon("Bow", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Bows, 0, 0, 22, "bow_fire"));
            var crossbow = Weapon("CrossbowArbalest", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Crossbows, 0, 0, 40, "crossbow_fire");
            crossbow.GetComponent<ItemDrop>().m_itemData.m_shared.m_ammoType = "$ammo_bolts";
            items.Add(crossbow);
            var bolt = Item("BoltBone", ItemDrop.ItemData.ItemType.Ammo, 0.1f, 100);
            bolt.GetComponent<ItemDrop>().m_itemData.m_shared.m_ammoType = "$ammo_bolts";
            bolt.GetComponent<ItemDrop>().m_itemData.m_shared.m_damages.m_pierce = 20f;
            items.Add(bolt);
            var shield = Item("ShieldWood", ItemDrop.ItemData.ItemType.Shield, 3f, 1);
            shield.GetComponent<ItemDrop>().m_itemData.m_shared.m_blockPower = 20f;
            shield.GetComponent<ItemDrop>().m_itemData.m_shared.m_deflectionForce = 10f;
            shield.GetComponent<ItemDrop>().m_itemData.m_shared.m_skillType = Skills.SkillType.Blocking;
            items.Add(shield);
            var torch = Weapon("Torch", ItemDrop.ItemData.ItemType.Torch, Skills.SkillType.Clubs, 0, 4, 0, "swing_axe");
            torch.GetComponent<ItemDrop>().m_itemData.m_shared.m_damages.m_fire = 15f;
            items.Add(torch);
            items.Add(Armour("ArmorLeatherChest", ItemDrop.ItemData.ItemType.Chest, 4));
            items.Add(Armour("ArmorLeatherLegs", ItemDrop.ItemData.ItemType.Legs, 4));
            items.Add(Armour("HelmetLeather", ItemDrop.ItemData.ItemType.Helmet, 4));
            items.Add(Armour("ArmorBronzeChest", ItemDrop.ItemData.ItemType.Chest, 8));
            items.Add(Armour("ArmorBronzeLegs", ItemDrop.ItemData.ItemType.Legs, 8));
            items.Add(Armour("HelmetBronze", ItemDrop.ItemData.ItemType.Helmet, 8));
            var hammer = Item("Hammer", ItemDrop.ItemData.ItemType.Tool, 2f, 1);
            hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = hammer.AddComponent<PieceTable>();
            items.Add(hammer);
            var cultivator = Item("Cultivator", ItemDrop.ItemData.ItemType.Tool, 2f, 1);
            cultivator.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = cultivator.AddComponent<PieceTable>();
            items.Add(cultivator);
            return items;
        }

        /// <summary>The scene prefabs: pieces, stations, plants and pickables, plus every item.</summary>
        internal static List<GameObject> Prefabs(List<GameObject> items)
        {
            var prefabs = new List<GameObject>(items);
            prefabs.Add(Piece("piece_workbench", "$piece_workbench"));
            prefabs.Add(Piece("forge", "$piece_forge"));
            var cauldron = Piece("piece_cauldron", "$piece_cauldron");
            prefabs.Add(cauldron);
            var cooking = Piece("piece_cookingstation", null);
            var cook = cooking.AddComponent<CookingStation>();
            cook.m_conversion.Add(new CookingStation.ItemConversion { m_from = Drop(items, "RawMeat"), m_to = Drop(items, "CookedMeat"), m_cookTime = 25f });
            cook.m_conversion.Add(new CookingStation.ItemConversion { m_from = Drop(items, "FishRaw"), m_to = Drop(items, "FishCooked"), m_cookTime = 25f });
            prefabs.Add(cooking);
            var oven = Piece("piece_oven", null);
            // The oven bakes bread from BarleyFlour directly, whereas in the game bread is baked
            // from bread dough, which is made with barley flour.
            oven.AddComponent<CookingStation>().m_conversion.Add(new CookingStation.ItemConversion { m_from = Drop(items, "BarleyFlour"), m_to = Drop(items, "Bread"), m_cookTime = 50f });
            prefabs.Add(oven);
            var chest = Piece("piece_chest_wood", null);
            var container = chest.AddComponent<Container>();
            container.m_name = "$piece_chestwood";
            container.m_width = 5;
            container.m_height = 2;
            prefabs.Add(chest);
            var fermenter = Piece("fermenter", null);
            var ferment = fermenter.AddComponent<Fermenter>();
            ferment.m_conversion.Add(new Fermenter.ItemConversion { m_from = Drop(items, "MeadBaseTasty"), m_to = Drop(items, "MeadTasty"), m_producedItems = 6 });
            ferment.m_conversion.Add(new Fermenter.ItemConversion { m_from = Drop(items, "MeadBaseHealthMinor"), m_to = Drop(items, "MeadHealthMinor"), m_producedItems = 6 });
            prefabs.Add(fermenter);
            var windmill = Piece("windmill", null);
            windmill.AddComponent<Smelter>().m_conversion.Add(new Smelter.ItemConversion { m_from = Drop(items, "Barley"), m_to = Drop(items, "BarleyFlour") });
            prefabs.Add(windmill);
            var smelter = Piece("smelter", null);
            // The smelter here turns Copper straight into Bronze, whereas the game's smelter turns
            // ore into metal bars, and bronze is made from copper and tin at the forge.
            smelter.AddComponent<Smelter>().m_conversion.Add(new Smelter.ItemConversion { m_from = Drop(items, "Copper"), m_to = Drop(items, "Bronze") });
            prefabs.Add(smelter);
            foreach (string crop in new[] { "Barley", "Carrot", "Flax", "Onion", "Turnip" })
            {
                var pick = World("Pickable_" + crop);
                var p = pick.AddComponent<Pickable>();
                p.m_itemPrefab = items.Find(i => i.name == crop);
                p.m_amount = 1;
                prefabs.Add(pick);
                var sapling = Make("sapling_" + crop.ToLowerInvariant());
                sapling.AddComponent<Piece>().m_name = "$piece_sapling_" + crop.ToLowerInvariant();
                var plant = sapling.AddComponent<Plant>();
                plant.m_name = crop;
                plant.m_grownPrefabs = new[] { pick };
                prefabs.Add(sapling);
            }
            var tree = World("Beech1").AddComponent<TreeBase>();
            tree.m_health = 60f;
            // This tree drops its wood itself and leaves no log, whereas in the game a felled
            // beech falls as a Beech_log that is then cut for wood.
            tree.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = items.Find(i => i.name == "Wood"), m_stackMin = 10, m_stackMax = 10 });
            prefabs.Add(tree.gameObject);
            var log = World("Beech_log").AddComponent<TreeLog>();
            log.m_health = 40f;
            log.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = items.Find(i => i.name == "Wood"), m_stackMin = 5, m_stackMax = 5 });
            prefabs.Add(log.gameObject);
            var rock = World("rock4_copper").AddComponent<MineRock5>();
            rock.m_health = 60f;
            // The rock yields Copper, the metal itself, whereas the game's copper deposit yields
            // copper ore and stone.
            rock.m_dropItems.m_drops.Add(new DropTable.DropData { m_item = items.Find(i => i.name == "Copper"), m_stackMin = 5, m_stackMax = 5 });
            prefabs.Add(rock.gameObject);
            foreach (string berry in new[] { "Raspberry", "Blueberries" })
            {
                var bush = World(berry == "Raspberry" ? "RaspberryBush" : "BlueberryBush").AddComponent<Pickable>();
                bush.m_itemPrefab = items.Find(i => i.name == berry);
                bush.m_respawnTimeMinutes = 300f;
                prefabs.Add(bush.gameObject);
            }
            return prefabs;
        }

        /// <summary>A world object the network knows (trees, logs, rocks, pickables).</summary>
        private static GameObject World(string name)
        {
            var go = Make(name);
            go.AddComponent<ZNetView>();
            return go;
        }

        /// <summary>The game's own vegetation table, what new land grows: trees and berries in the meadows, ore and blueberries in the black forest.</summary>
        internal static List<ZoneSystem.ZoneVegetation> Vegetation(ZNetScene scene)
        {
            var list = new List<ZoneSystem.ZoneVegetation>();
            foreach (var (name, biome, min, max) in new[] { ("Beech1", Heightmap.Biome.Meadows, 2, 4), ("RaspberryBush", Heightmap.Biome.Meadows, 1, 3),
                ("rock4_copper", Heightmap.Biome.BlackForest, 1, 2), ("BlueberryBush", Heightmap.Biome.BlackForest, 1, 3) })
            {
                list.Add(new ZoneSystem.ZoneVegetation { m_name = name, m_prefab = scene.GetPrefab(name), m_enable = true, m_biome = biome, m_min = min, m_max = max });
            }
            return list;
        }

        private static ItemDrop Drop(List<GameObject> items, string name)
        {
            return items.Find(i => i.name == name).GetComponent<ItemDrop>();
        }

        /// <summary>The game's own status effects, by the names the mod looks up.</summary>
        internal static List<StatusEffect> StatusEffects()
        {
            var list = new List<StatusEffect>();
            foreach (string n in new[] { "Wet", "Cold", "Freezing", "Rested", "Burning", "Encumbered", "Poison",
                "Frost", "Lightning", "Smoked", "Slimed", "Tared", "Spirit", "Harpooned" })
            {
                var se = ScriptableObject.CreateInstance<StatusEffect>();
                se.name = n;
                se.m_name = "$se_" + n.ToLowerInvariant();
                se.m_ttl = 10f;
                list.Add(se);
            }
            // A guardian power, as a boss stone grants it.
            var power = ScriptableObject.CreateInstance<StatusEffect>();
            power.name = "GP_Eikthyr";
            power.m_name = "$se_eikthyr";
            power.m_ttl = 300f;
            list.Add(power);
            return list;
        }
    }
}
