/*
 * Holds the mod's BepInEx config entries as static fields, which stay null until Bind is called
 * with the plugin's ConfigFile. It also provides helpers that match names against comma-separated
 * fragment lists. Most entries are bound through Synced, which forwards to ConfigFile.Bind with a
 * plain string description. The UI entries bind directly so they can carry a value range. The
 * intoxicant list can be read freshly split on every call through MatchesFragment, or through an
 * array cache rebuilt whenever the raw string changes.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace Seldenor.Config
{
    /// <summary>
    /// Every tunable the mod exposes.
    /// </summary>
    internal static class ModConfig
    {
        // --- Progression -----------------------------------------------------

        internal static ConfigEntry<int> PointInterval;
        /// <summary>
        /// These prestige entries sit in the Prestige section. Cap limits how many times one skill
        /// can be prestiged, and each prestige is described as adding EffectiveLevelsPerRank levels
        /// and PointsPerRank pool points.
        /// </summary>
        internal static ConfigEntry<bool> PrestigeEnabled;
        internal static ConfigEntry<int> PrestigeCap;
        internal static ConfigEntry<int> PrestigeEffectiveLevels;
        internal static ConfigEntry<int> PrestigePoints;

        // --- Respec ----------------------------------------------------------

        internal static ConfigEntry<bool> FreeRespec;
        /// <summary>
        /// The description has one point refunding one rank, so with the default 2 a single Unwoven
        /// Thread undoes two ranks.
        /// </summary>
        internal static ConfigEntry<int> RespecPointsPerItem;

        /// <summary>
        /// Set automatically. The server's copy is compared against the client's
        /// own perk database to spot a player running different numbers.
        /// </summary>
        internal static ConfigEntry<string> DatabaseFingerprint;

        /// <summary>
        /// Read as a switch for generating generic trees for skills added by other mods that have
        /// no authored tree.
        /// </summary>
        internal static ConfigEntry<bool> GenerateStubTrees;

        /// <summary>
        /// A compile-time constant rather than a config entry, so the respec item's name cannot be
        /// changed from the config file.
        /// </summary>
        internal const string RespecItemName = "Unwoven Thread";

        // --- Content ---------------------------------------------------------

        /// <summary>
        /// Name fragments that count as drunk, for anything gated on it.
        ///
        /// Valheim has no drunk state to read and no flag marking a consumable as
        /// alcohol - a mead is an ordinary food with ordinary stats and merely a
        /// status effect. So rather than write a perk for each mead, meads are
        /// recognised by name.
        /// </summary>
        internal static ConfigEntry<string> Intoxicants;

        /// <summary>
        /// Name fragments that count as kitchen gear: swinging one of these
        /// counts as cooking, deliberately.
        /// </summary>
        internal static ConfigEntry<string> Utensils;

        /// <summary>
        /// This group covers the pie switch, the meat and vegetable fragment lists, and how many
        /// pies to keep.
        /// </summary>
        internal static ConfigEntry<bool> PiesEnabled;
        internal static ConfigEntry<string> PieMeats;
        internal static ConfigEntry<string> PieVegetables;
        internal static ConfigEntry<int> PieLimit;

        /// <summary>
        /// A fraction of base cost, not a percentage; the description puts the floor at one tenth
        /// of normal cost at the default 0.1.
        /// </summary>
        internal static ConfigEntry<float> CostFloor;
        internal static ConfigEntry<bool> DualWieldEnabled;
        /// <summary>
        /// Counts blows, so at 3 every third blow adds an offhand strike; a lower value means more
        /// frequent strikes.
        /// </summary>
        internal static ConfigEntry<int> DualWieldCadence;
        internal static ConfigEntry<bool> AttackStringsEnabled;
        /// <summary>
        /// A percentage, not a fraction: at 45 a cooldown is cut by at most 45%.
        /// </summary>
        internal static ConfigEntry<float> IdolCooldownCap;

        // --- Interface -------------------------------------------------------

        internal static ConfigEntry<float> UiScale;
        /// <summary>
        /// Bound under UI directly through cfg.Bind, like Scale and TreeZoom, rather than through
        /// Synced.
        /// </summary>
        internal static ConfigEntry<bool> HideUnlearnedSkills;
        internal static ConfigEntry<float> TreeZoom;

        // --- Misc ------------------------------------------------------------

        internal static ConfigEntry<bool> Verbose;

        /// <summary>
        /// Must run before anything reads these fields; callers elsewhere guard the unbound state
        /// with null checks. A default value here only takes effect when the config file has no
        /// value for that section and key yet.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            // Sections and keys are what appear in the config file, so renaming either one leaves
            // the old saved value unread and brings back the default.
            PointInterval = Synced(cfg, "Progression", "PointInterval", 10,
                "COMBINED skill levels per perk point, summed across every skill. "
                + "Points go into one pool and spend in any tree, so breadth pays as well as depth - "
                + "and because a point goes anywhere, it costs more than it would if it were locked to one skill. "
                + "Derived from high-water marks, so lowering this retroactively grants more.");

            PrestigeEnabled = Synced(cfg, "Prestige", "Enabled", true,
                "Allow prestiging a skill once it reaches level 100.");
            PrestigeCap = Synced(cfg, "Prestige", "Cap", 5,
                "Maximum prestiges per skill. Uncapped effective-level bonuses stack into the "
                + "Skyrim legendary-skill exploit, so this defaults low.");
            PrestigeEffectiveLevels = Synced(cfg, "Prestige", "EffectiveLevelsPerRank", 2,
                "Permanent effective skill levels granted per prestige, applied through "
                + "StatusEffect.ModifySkillLevel.");
            PrestigePoints = Synced(cfg, "Prestige", "PointsPerRank", 2,
                "Permanent perk points granted per prestige. They land in the shared pool like every "
                + "other point, so they spend anywhere.");

            FreeRespec = Synced(cfg, "Respec", "FreeRespec", true,
                "Refunds cost nothing. Intended for testing; turn off for release and let the "
                + "Unwoven Thread be the only way to respec.");
            RespecPointsPerItem = Synced(cfg, "Respec", "PointsPerItem", 2,
                "Respec points granted by one Unwoven Thread. One point refunds one rank.");

            // The 0.1f literal makes Synced infer float; an int literal would produce
            // ConfigEntry<int>, which cannot be assigned to this field.
            CostFloor = Synced(cfg, "Combat", "CostFloor", 0.1f,
                "The least a stamina cost can be reduced to, as a fraction of its base. 0.1 means an "
                + "attack can never cost less than a tenth of normal however many reduction perks are "
                + "stacked. This exists because the reductions in the database total -565%, which "
                + "unclamped inverts the sign and makes attacking restore stamina. Raise it to make "
                + "deep stamina builds less extreme; do not set it to zero.");
            DualWieldEnabled = Synced(cfg, "Combat", "DualWield", true,
                "Offhand weapons, shields and torches contribute to your attacks. The offhand is NOT "
                + "separately animated - Valheim's dual-wield weapons are a single item carrying both "
                + "models, and a second animated swing would need an asset bundle rebuilt for every "
                + "Unity version. Turning this off leaves the perks bought but inert.");
            AttackStringsEnabled = Synced(cfg, "Combat", "AttackStrings", true,
                "Blows landed in an unbroken string escalate: the second is cheaper, the third hits "
                + "harder. The effect is proportional to the weapon skill, so a novice barely notices "
                + "it and a veteran fights in phrases. Pausing or switching weapon type breaks the string.");
            IdolCooldownCap = Synced(cfg, "Combat", "IdolCooldownCap", 45f,
                "Largest percentage the Idol Usage tree may cut from a guardian power's cooldown. "
                + "Capped short of free on purpose: a power you can hold up permanently stops being "
                + "a moment and becomes a passive.");

            // Binding order has no effect on reading, since each entry is found by its section and
            // key, so this can sit apart from the other dual-wield entry.
            DualWieldCadence = Synced(cfg, "Combat", "DualWieldCadence", 3,
                "Every Nth blow lands an offhand strike on top of the passive share. Lower is more "
                + "frequent and more damage.");

            PiesEnabled = Synced(cfg, "Content", "Pies", false,
                "Bake the generated pies as real items. OFF by default, and that is deliberate: "
                + "everything else in this mod changes numbers on things the game already has, while "
                + "this creates new item prefabs - the one kind of change that can leave a mark on a "
                + "save. Turn it on in single player first, with somebody watching. nsg.pies shows "
                + "what it would make without baking anything.");
            // A config entry holds one string, so the whole list is a single comma-separated
            // default and is edited the same way in the file.
            PieMeats = Synced(cfg, "Content", "PieMeats",
                "Meat,Fish,Serpent,Chicken,Bacon,Ham,Sausage,Lox,Neck,Boar,Deer,Wolf,Hare",
                "Name fragments that count as the meat half of a pie. Matched against prefab names, "
                + "so anything a mod adds joins in without a rebuild.");
            PieVegetables = Synced(cfg, "Content", "PieVegetables",
                "Carrot,Turnip,Onion,Mushroom,Barley,Flax,Berries,Raspberry,Blueberry,Cloudberry,"
                + "Dandelion,Thistle,Magecap,Jotun,Seed",
                "Name fragments that count as the other half. Same matching as PieMeats.");
            PieLimit = Synced(cfg, "Content", "PieLimit", 40,
                "How many pies to keep. Crossing everything with everything runs past a hundred and "
                + "fifty, and a player scrolling a cauldron full of near-identical pies is worse off "
                + "than one with forty good ones. The best are kept, not the first found.");

            Utensils = Synced(cfg, "Content", "Utensils",
                "fork,ladle,spoon,pan,pot,skewer,rolling pin,cleaver,baguette,salami,pie",
                "Comma-separated name fragments that count as kitchen gear. Swinging one trains "
                + "Cooking instead of Tavern Brawler, which is what makes the Chef Paladin a "
                + "discipline rather than a joke about being drunk. Food needs no list - the game "
                + "already marks it - so this is only for the things you cook WITH. Add new items "
                + "here the moment they are installed; no rebuild.");

            // IsIntoxicantName and IntoxicantNames both read this entry's current Value on every
            // call, so edits to it take effect without binding again.
            Intoxicants = Synced(cfg, "Content", "Intoxicants",
                "mead,ale,wine,tar,drunk",
                "Comma-separated name fragments that count as being drunk, for Drunken Fist and anything "
                + "else gated on 'intoxicated'. Valheim has no drunk state and no flag marking a consumable "
                + "as alcohol - meads are ordinary food with ordinary status effects - so this is a list of "
                + "names, matched case-insensitively against active status effects. Add a modded mead's "
                + "status effect name here and it works immediately.");

            // Empty by default, and the check and fingerprint commands both treat an empty value
            // as nothing having been received from a server.
            DatabaseFingerprint = Synced(cfg, "Content", "DatabaseFingerprint", "",
                "Set automatically. The server's copy of this is pushed to everyone and compared against "
                + "their own perks.json; a mismatch means somebody is playing with different numbers. Do "
                + "not edit it by hand - it is recomputed from the database every load.");
            GenerateStubTrees = Synced(cfg, "Content", "GenerateStubTrees", true,
                "Build a generic 12-node tree for any skill registered by another mod that has no "
                + "authored tree of its own.");

            // Bound straight through cfg.Bind because a range needs a ConfigDescription, which
            // Synced does not accept. BepInEx clamps values outside the range, so 3.0 in the file
            // reads as 2.5.
            UiScale = cfg.Bind("UI", "Scale", 1.35f, new ConfigDescription(
                "Scales the whole perk panel. The panel lays itself out in virtual pixels and then "
                + "scales up, so 2.0 gives genuinely larger text rather than the same text with more "
                + "padding. 1.35 is a sensible floor on 4K.",
                new AcceptableValueRange<float>(0.8f, 2.5f)));
            HideUnlearnedSkills = cfg.Bind("UI", "HideUnlearnedSkills", true,
                "Hide a skill's tree until the skill has been levelled at least once. A sector tree "
                + "shows as soon as any of its members has been levelled. Nothing is lost by hiding - "
                + "the high-water mark still tracks - and the rail goes from 33 entries to the handful "
                + "you actually play.");
            // Same range mechanism as Scale, so 0.3 in the file reads as 0.45.
            TreeZoom = cfg.Bind("UI", "TreeZoom", 1.35f, new ConfigDescription(
                "Starting zoom for the tree canvas. The view opens centred on where you left it, or "
                + "on your deepest perk, rather than fitting the whole lattice into the window at "
                + "unreadable size.",
                new AcceptableValueRange<float>(0.45f, 2.5f)));

            Verbose = cfg.Bind("Debug", "Verbose", false, "Log every point grant, purchase and refund.");

        }

        // --- Affliction matching --------------------------------------------

        /// <summary>True if an applied effect's name contains any configured intoxicant fragment. Parses on
        /// demand from the config string, so edits apply immediately with nothing to rebuild or restart.</summary>
        internal static bool IsIntoxicantName(string name) => MatchesFragment(name, Intoxicants?.Value);

        /// <summary>True if a name contains any of the comma-separated fragments, ignoring case.</summary>
        internal static bool MatchesFragment(string name, string fragments)
        {
            // Null or empty on either side gives false, so an unbound Intoxicants entry matches
            // nothing.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(fragments)) return false;
            // The string is split again on every call; for example, the name "Strong_ALE" against
            // "mead, ale" trims " ale" to "ale" and matches regardless of case.
            foreach (var f in fragments.Split(','))
            {
                var frag = f.Trim();
                // Blank fragments from doubled or trailing commas are skipped, because IndexOf of
                // an empty string returns 0 and would match every name.
                if (frag.Length > 0 && name.IndexOf(frag, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        // The intoxicant fragments, parsed once and reused until the config string changes.
        // The cache is keyed on the raw config value and swapped wholesale, so a change is picked up
        // with no explicit reload and a reader mid-loop keeps iterating the array it started with.
        private static string[] _intoxicantCache;
        /// <summary>
        /// Holds the raw text the cache was built from, and is compared by value on each call.
        /// </summary>
        private static string _intoxicantRaw;

        /// <summary>The intoxicant fragments, split and trimmed once per distinct config value.</summary>
        internal static string[] IntoxicantNames()
        {
            var raw = Intoxicants?.Value ?? string.Empty;
            // A cache hit needs both a built array and the same raw text; C# string equality
            // compares contents, so a freshly read but identical string still hits.
            if (_intoxicantCache != null && _intoxicantRaw == raw) return _intoxicantCache;
            _intoxicantRaw = raw;
            var parts = raw.Split(',');
            var list = new List<string>(parts.Length);
            foreach (var f in parts)
            {
                var frag = f.Trim();
                // Uses the same trimming rule as MatchesFragment: "mead,, ale " yields mead and
                // ale, and an unbound entry yields an empty array.
                if (frag.Length > 0) list.Add(frag);
            }
            _intoxicantCache = list.ToArray();
            return _intoxicantCache;
        }

        /// <summary>
        /// T is inferred from the default value, which sets the entry's type. The description goes
        /// in as a plain string, so no acceptable-value range can be attached this way.
        /// </summary>
        private static ConfigEntry<T> Synced<T>(ConfigFile cfg, string section, string key,
            T value, string description) =>
            cfg.Bind(section, key, value, description);
    }
}
