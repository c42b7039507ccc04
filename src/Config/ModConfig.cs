using System;
using BepInEx.Configuration;
using Jotunn.Configs;

namespace Seldenor.Config
{
    internal static class ModConfig
    {
        // Progression
        internal static ConfigEntry<int> PointInterval;

        internal static ConfigEntry<bool> PrestigeEnabled;
        internal static ConfigEntry<int>  PrestigeCap;
        internal static ConfigEntry<int>  PrestigeEffectiveLevels;
        internal static ConfigEntry<int>  PrestigePoints;

        // Respec
        internal static ConfigEntry<bool> FreeRespec;
        internal static ConfigEntry<int>  RespecPointsPerItem;

        internal const string RespecItemName = "Unwoven Thread";

        // Combat
        internal static ConfigEntry<float> CostFloor;

        internal static ConfigEntry<bool>  DualWieldEnabled;
        internal static ConfigEntry<int>   DualWieldCadence;

        /// <summary>
        /// ATTACK STRINGS. Blows landed in an unbroken string escalate - the second is cheaper,
        /// the third hits harder - in proportion to the weapon skill.
        /// </summary>
        internal static ConfigEntry<bool>  AttackStringsEnabled;

        internal static ConfigEntry<float> IdolCooldownCap;

        // UI
        internal static ConfigEntry<float> UiScale;
        internal static ConfigEntry<bool>  HideUnlearnedSkills;
        internal static ConfigEntry<float> TreeZoom;

        // Content
        internal static ConfigEntry<string> DatabaseFingerprint;
        internal static ConfigEntry<bool>   GenerateStubTrees;

        /// <summary>
        /// What counts as "under the influence". Valheim has no drunk state and no flag on a
        /// consumable to say it is alcohol - meads are ordinary food with ordinary status effects -
        /// so this is matched against the names of active status effects.
        /// </summary>
        internal static ConfigEntry<string> Intoxicants;
        internal const string DefaultIntoxicants = "mead,ale,wine,tar,drunk,brew";

        internal static ConfigEntry<string> Utensils;

        /// <summary>
        /// Kitchen gear. Swinging one of these trains Cooking, not Tavern Brawler. Matched against
        /// item name, so adding the next tool is editing this string rather than a rebuild.
        /// </summary>
        internal const string DefaultUtensils =
            "fork,ladle,spoon,pan,pot,skewer,rolling pin,cleaver,baguette,salami,pie,apron";

        /// <summary>
        /// Whether the generated pies are baked as real items. Off by default: this creates item
        /// prefabs at startup, the one kind of change that can leave a mark on a save.
        /// </summary>
        internal static ConfigEntry<bool> PiesEnabled;

        /// <summary>
        /// The trees a player has pinned, comma-separated tree keys. A pinned tree appears at the
        /// front of the rail and stays where it was.
        /// </summary>
        internal static ConfigEntry<string> FavouriteTrees;

        /// <summary>How far a single mouse-wheel notch throws the skill rail.</summary>
        internal static ConfigEntry<float> RailScrollSpeed;

        /// <summary>
        /// How long the rail keeps moving after the wheel stops: the fraction of speed kept,
        /// 0 stops dead.
        /// </summary>
        internal static ConfigEntry<float> RailGlide;

        /// <summary>
        /// Leave the hotbar row alone when cycling. Pointing the mouse at an item still overrides
        /// this: an explicit gesture is not second-guessed.
        /// </summary>
        internal static ConfigEntry<bool>   BrawlerSpareHotbar;

        /// <summary>
        /// An item is left alone when a key in its custom data contains one of these fragments.
        /// </summary>
        internal static ConfigEntry<string> BrawlerFavouriteKeys;

        /// <summary>The existing food every generated pie is cloned from.</summary>
        internal static ConfigEntry<string> PieBaseItem;

        /// <summary>
        /// Which buildable the pies are made at. Defaults to this mod's own Pie Counter; set it to
        /// piece_cauldron to put them back.
        /// </summary>
        internal static ConfigEntry<string> PieStation;

        internal const string DefaultPieStation = "nsg_pie_counter";

        /// <summary>Smoke Hooks, jerky and Nordic Steel.</summary>
        internal static ConfigEntry<bool> SmokingEnabled;

        /// <summary>The six converting buildables, four tiers each.</summary>
        internal static ConfigEntry<bool> StationsEnabled;

        /// <summary>What the crops turn into. Needs Crops on for the chains that start at a crop.</summary>
        internal static ConfigEntry<bool> PantryEnabled;

        /// <summary>The cooking arsenal, cloned from vanilla weapons and armour.</summary>
        internal static ConfigEntry<bool> ArsenalEnabled;

        /// <summary>
        /// Eight new crops for the Cultivator, wearing vanilla plants' art recoloured and rescaled.
        /// </summary>
        internal static ConfigEntry<bool> CropsEnabled;

        /// <summary>
        /// Whether the new crops also grow on their own in newly generated land, not only where a
        /// player has planted them.
        /// </summary>
        internal static ConfigEntry<bool> WildCropsEnabled;

        /// <summary>
        /// The prefab test. OFF by default: it creates a buildable and an item prefab at runtime,
        /// the one kind of change that can leave a mark on a save.
        /// </summary>
        internal static ConfigEntry<bool>   BakeryEnabled;
        internal static ConfigEntry<string> BakeryCounterSource;
        internal static ConfigEntry<string> BakeryPieSource;
        internal static ConfigEntry<string> BakeryCounterCost;
        internal static ConfigEntry<string> BakeryPieCost;

        internal static ConfigEntry<string> PieMeats;
        internal static ConfigEntry<string> PieVegetables;
        internal static ConfigEntry<int>    PieLimit;

        // Logging
        internal static ConfigEntry<bool> Verbose;

        /// <summary>Bind everything. Call once from the plugin's Awake.</summary>
        internal static void Bind(ConfigFile cfg)
        {
            PointInterval = Synced(cfg, "Progression", "PointInterval", 10,
                "COMBINED skill levels per perk point, summed across every skill. Points go into one pool " +
                "and spend in any tree, so breadth pays as well as depth - and because a point goes " +
                "anywhere, it costs more than it would if it were locked to one skill. Derived from " +
                "high-water marks, so lowering this retroactively grants more.");

            PrestigeEnabled        = Synced(cfg, "Prestige", "Enabled", true,
                "Allow prestiging a skill once it reaches level 100.");
            PrestigeCap            = Synced(cfg, "Prestige", "Cap", 5,
                "Maximum prestiges per skill. Uncapped effective-level bonuses stack into the Skyrim " +
                "legendary-skill exploit, so this defaults low.");
            PrestigeEffectiveLevels = Synced(cfg, "Prestige", "EffectiveLevelsPerRank", 2,
                "Permanent effective skill levels granted per prestige, applied through " +
                "StatusEffect.ModifySkillLevel.");
            PrestigePoints         = Synced(cfg, "Prestige", "PointsPerRank", 2,
                "Permanent perk points granted per prestige. They land in the shared pool like every " +
                "other point, so they spend anywhere.");

            FreeRespec        = Synced(cfg, "Respec", "FreeRespec", true,
                "Refunds cost nothing. Intended for testing; turn off for release and let the Unwoven " +
                "Thread be the only way to respec.");
            RespecPointsPerItem = Synced(cfg, "Respec", "PointsPerItem", 2,
                "Respec points granted by one Unwoven Thread. One point refunds one rank.");

            CostFloor = Synced(cfg, "Combat", "CostFloor", 0.1f,
                "The least a stamina cost can be reduced to, as a fraction of its base. 0.1 means an " +
                "attack can never cost less than a tenth of normal however many reduction perks are " +
                "stacked. This exists because the reductions in the database total -565%, which " +
                "unclamped inverts the sign and makes attacking restore stamina. Raise it to make " +
                "deep stamina builds less extreme; do not set it to zero.");

            DualWieldEnabled = Synced(cfg, "Combat", "DualWield", true,
                "Offhand weapons, shields and torches contribute to your attacks. The offhand is NOT " +
                "separately animated - Valheim's dual-wield weapons are a single item carrying both " +
                "models, and a second animated swing would need an asset bundle rebuilt for every " +
                "Unity version. Turning this off leaves the perks bought but inert.");

            AttackStringsEnabled = Synced(cfg, "Combat", "AttackStrings", true,
                "Blows landed in an unbroken string escalate: the second is cheaper, the third hits " +
                "harder. The effect is proportional to the weapon skill, so a novice barely notices it " +
                "and a veteran fights in phrases. Pausing or switching weapon type breaks the string.");
            IdolCooldownCap = Synced(cfg, "Combat", "IdolCooldownCap", 45f,
                "Largest percentage the Idol Usage tree may cut from a guardian power's cooldown. " +
                "Capped short of free on purpose: a power you can hold up permanently stops being a " +
                "moment and becomes a passive.");

            DualWieldCadence = Synced(cfg, "Combat", "DualWieldCadence", 3,
                "Every Nth blow lands an offhand strike on top of the passive share. Lower is more " +
                "frequent and more damage.");

            FavouriteTrees = cfg.Bind<string>("Interface", "FavouriteTrees", "",
                "Tree keys pinned to the front of the rail, comma separated. Right-click a tab to pin " +
                "it. A pinned tree appears at the front AND stays where it was, so learning where " +
                "something lives still pays off.");

            RailScrollSpeed = cfg.Bind<float>("Interface", "RailScrollSpeed", 2600f,
                "How hard one notch of the wheel throws the skill rail. The old value was roughly 160 " +
                "and it was a crawl on a long rail.");

            RailGlide = cfg.Bind<float>("Interface", "RailGlide", 0.16f,
                "How long the rail keeps sliding after you let go, 0 to 0.5. This is Unity's " +
                "deceleration rate: it is the fraction of speed KEPT each second, so higher is a " +
                "longer skid. Set 0 to stop dead.");
            BrawlerSpareHotbar = cfg.Bind<bool>("Tavern Brawler", "SpareHotbar", true,
                "Leave everything on the hotbar row alone when cycling. Valheim has no inventory " +
                "favourites to read, and the hotbar is where people keep the things they do not want " +
                "thrown. Pointing at an item with the mouse overrides this - an explicit gesture is " +
                "not second-guessed.");
            BrawlerFavouriteKeys = cfg.Bind<string>("Tavern Brawler", "FavouriteKeys",
                "favorit,favourit,lock,pin,quickslot",
                "Comma-separated fragments. An item is left alone if any key in its custom data " +
                "contains one of these. Mods that add item favouriting store their flag there, and " +
                "this mod cannot know which key yours uses - so if yours is missed, add its key name " +
                "here.");

            PieBaseItem = Synced(cfg, "Content", "PieBaseItem", "QueensJam",
                "Which existing food every generated pie is cloned from. It supplies the mesh, the " +
                "icon and the eating animation; the food values are overwritten per pie.");
            PieStation = Synced(cfg, "Content", "PieStation", DefaultPieStation,
                "Which buildable's crafting station pies are made at. Defaults to this mod's own Pie " +
                "Counter - forty pies on the base cauldron is a menu you scroll past to find the soup. " +
                "Set it to piece_cauldron to put them back.");
            SmokingEnabled = Synced(cfg, "Content", "Smoking", true,
                "Smoke Hooks and Nordic Steel. A hook is a cheap two-by-two station: hang meat in the " +
                "top row, take jerky from the bottom, half an hour later. Jerky is generated for every " +
                "meat this modlist has rather than a fixed list, so a mod that adds a meat gets jerky " +
                "for it. Nordic Steel is bones and iron, and is what the top station tier is named after.");
            StationsEnabled = Synced(cfg, "Content", "Stations", true,
                "The six automation buildings - Cooking Chute, Cauldron Sloop, Mead Masher, " +
                "Hydroponics, Fish Farm and Animal Hovel - in Stone, Bronze, Iron and Nordic Steel. " +
                "Each is one Container split top-to-bottom: put inputs in the upper rows, take outputs " +
                "from the lower ones. Tiers scale OUTPUT, never speed. They keep working while you are " +
                "away and pay their experience to whoever built them the next time that person is standing there.");
            PantryEnabled = Synced(cfg, "Content", "Pantry", true,
                "What the crops turn into: Wheat Flour and Bread, Sugar, Pearl Oil, and the Red and " +
                "Gore brews. Flour and bread are MILLED and BAKED rather than crafted - you load a " +
                "windmill or an oven and walk away - and the brews ferment in a barrel like mead, " +
                "which is also what keeps them compatible with Drunken Fist. Needs Crops on for the " +
                "chains that start at a crop.");
            ArsenalEnabled = Synced(cfg, "Content", "Arsenal", true,
                "The cooking arsenal: Salami, Baguette, Carving Fork, Chainmail Apron, Chainmail " +
                "Spaghetti and Clown Boots. Cloned from vanilla weapons and armour, so they arrive " +
                "already animated and balanced; three of them are also food. Swinging any of them " +
                "trains Cooking rather than Brawler, which is what the Chef Paladin archetype has been " +
                "waiting for.");
            CropsEnabled = Synced(cfg, "Content", "Crops", true,
                "Eight new crops - Wheat, Sugar Cane, Beet, Cucumber, Cabbage, Pearl, Eggplant and " +
                "Boar Vine - each planted with the cultivator and grown into a harvest. They wear " +
                "vanilla plants' art, recoloured and rescaled, so they cost no new models. Turning " +
                "this off stops them being created; it does not remove ones already planted in a " +
                "world, which go dormant and come back if you turn it on again.");
            WildCropsEnabled = Synced(cfg, "Content", "WildCrops", true,
                "Whether the new crops also grow on their own. They are added to world generation, " +
                "which decides vegetation once per zone when that land is first created - so they " +
                "appear in ground generated from here on, including land you walk into during a " +
                "session, and never rewrite ground you have already explored. Needs Crops on.");
            BakeryEnabled = Synced(cfg, "Content", "Bakery", false,
                "The prefab test. Adds a Bakery Counter buildable costing one Wood, and a Raspberry " +
                "Pie made from one Raspberry at it. Both are clones of things the game already ships - " +
                "it is not meant to be good, it is meant to prove this mod can create a prefab at all, " +
                "which nothing else in the content plan can proceed without. Single player first.");
            BakeryCounterSource = Synced(cfg, "Content", "BakeryCounterSource",
                "piece_cauldron",
                "Which existing buildable the Bakery Counter is cloned from. It needs a Piece and a " +
                "CraftingStation on it.");
            BakeryPieSource = Synced(cfg, "Content", "BakeryPieSource",
                "QueensJam",
                "Which existing item the Raspberry Pie is cloned from. Any food works.");
            BakeryCounterCost = Synced(cfg, "Content", "BakeryCounterCost",
                "Wood", "What one of builds the counter.");
            BakeryPieCost = Synced(cfg, "Content", "BakeryPieCost",
                "Raspberry", "What one of makes a pie.");
            PiesEnabled = Synced(cfg, "Content", "Pies", false,
                "Bake the generated pies as real items. OFF by default, and that is deliberate: " +
                "everything else in this mod changes numbers on things the game already has, while " +
                "this creates new item prefabs - the one kind of change that can leave a mark on a " +
                "save. Turn it on in single player first, with somebody watching. nsg.pies shows " +
                "what it would make without baking anything.");
            PieMeats = Synced(cfg, "Content", "PieMeats",
                "Meat,Fish,Serpent,Chicken,Bacon,Ham,Sausage,Lox,Neck,Boar,Deer,Wolf,Hare",
                "Name fragments that count as the meat half of a pie. Matched against prefab names, so " +
                "anything a mod adds joins in without a rebuild.");
            PieVegetables = Synced(cfg, "Content", "PieVegetables",
                "Carrot,Turnip,Onion,Mushroom,Barley,Flax,Berries,Raspberry,Blueberry,Cloudberry,Dandelion,Thistle,Magecap,Jotun,Seed",
                "Name fragments that count as the other half. Same matching as PieMeats.");
            PieLimit = Synced(cfg, "Content", "PieLimit", 40,
                "How many pies to keep. Crossing everything with everything runs past a hundred and " +
                "fifty, and a player scrolling a cauldron full of near-identical pies is worse off " +
                "than one with forty good ones. The best are kept, not the first found.");

            Utensils = Synced(cfg, "Content", "Utensils", DefaultUtensils,
                "Comma-separated name fragments that count as kitchen gear. Swinging one trains " +
                "Cooking instead of Tavern Brawler, which is what makes the Chef Paladin a discipline " +
                "rather than a joke about being drunk. Food needs no list - the game already marks it - " +
                "so this is only for the things you cook WITH. Add new items here the moment they are " +
                "installed; no rebuild.");

            Intoxicants = Synced(cfg, "Content", "Intoxicants", DefaultIntoxicants,
                "Comma-separated name fragments that count as being drunk, for Drunken Fist and " +
                "anything else gated on 'intoxicated'. Valheim has no drunk state and no flag marking " +
                "a consumable as alcohol - meads are ordinary food with ordinary status effects - so " +
                "this is a list of names, matched case-insensitively against active status effects. " +
                "Add a modded mead's status effect name here and it works immediately.");

            DatabaseFingerprint = Synced(cfg, "Content", "DatabaseFingerprint", "",
                "Set automatically. The server's copy of this is pushed to everyone and compared " +
                "against their own perks.json; a mismatch means somebody is playing with different " +
                "numbers. Do not edit it by hand - it is recomputed from the database every load.");

            GenerateStubTrees = Synced(cfg, "Content", "GenerateStubTrees", true,
                "Build a generic 12-node tree for any skill registered by another mod that has no " +
                "authored tree of its own.");

            UiScale = cfg.Bind<float>("UI", "Scale", 1.35f, new ConfigDescription(
                "Scales the whole perk panel. The panel lays itself out in virtual pixels and then " +
                "scales up, so 2.0 gives genuinely larger text rather than the same text with more " +
                "padding. 1.35 is a sensible floor on 4K.",
                new AcceptableValueRange<float>(0.8f, 2.5f)));
            HideUnlearnedSkills = cfg.Bind<bool>("UI", "HideUnlearnedSkills", true,
                "Hide a skill's tree until the skill has been levelled at least once. A sector tree " +
                "shows as soon as any of its members has been levelled. Nothing is lost by hiding - " +
                "the high-water mark still tracks - and the rail goes from 33 entries to the handful " +
                "you actually play.");
            TreeZoom = cfg.Bind<float>("UI", "TreeZoom", 1.35f, new ConfigDescription(
                "Starting zoom for the tree canvas. The view opens centred on where you left it, or on " +
                "your deepest perk, rather than fitting the whole lattice into the window at unreadable " +
                "size.",
                new AcceptableValueRange<float>(0.45f, 2.5f)));

            Verbose = cfg.Bind<bool>("Debug", "Verbose", false, "Log every point grant, purchase and refund.");
        }

        /// <summary>
        /// Case-insensitive fragment match. Empty or whitespace fragments match NOTHING - never
        /// everything - so a blank or fat-fingered entry in the comma list can't sweep in unrelated
        /// items (an empty needle matches every string, which would make every item a utensil).
        /// </summary>
        internal static bool MatchesFragment(string name, string fragments)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(fragments)) return false;
            foreach (string raw in fragments.Split(',')) {
                string fragment = raw.Trim();
                if (fragment.Length == 0) continue;                             // blank never matches
                if (name.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        /// <summary>Cached by the raw string.</summary>
        static string[] _intoxicantCache;
        static string   _intoxicantRaw;

        internal static bool IsIntoxicantName(string name) => MatchesFragment(name, Intoxicants?.Value);

        internal static string[] IntoxicantNames()
        {
            string raw = Intoxicants != null ? Intoxicants.Value : string.Empty;
            if (_intoxicantCache != null && _intoxicantRaw == raw) return _intoxicantCache;

            _intoxicantRaw = raw;
            string[] parts = (raw ?? string.Empty).Split(',');
            var list = new System.Collections.Generic.List<string>(parts.Length);
            foreach (string part in parts)
            {
                string fragment = part.Trim();
                if (fragment.Length > 0) list.Add(fragment);
            }
            _intoxicantCache = list.ToArray();
            return _intoxicantCache;
        }

        static ConfigEntry<T> Synced<T>(ConfigFile cfg, string section, string key, T value, string description)
        {
            // Jotunn pushes an admin-only entry from the server to every client that joins.
            return cfg.Bind(section, key, value, new ConfigDescription(description, null,
                new ConfigurationManagerAttributes { IsAdminOnly = true }));
        }
    }
}
