/*
 * Defines the mod's eight skills. Each has a fixed identifier, a skill type derived from it, a
 * short key mapped through SkillKeys, and a name and description registered with Jotunn's
 * SkillManager. Register must run before anything reads the type properties, which hold the
 * default type until then. Other code checks Registered before raising these skills, so a failed
 * registration leaves them alone while the rest of the mod carries on.
 */
using System;
using Seldenor.Util;

namespace Seldenor.Progression
{
    // The character skills this mod adds, registered with the game through Jotunn.
    internal static class CustomSkills
    {
        internal const string ArmorId = "brasarex.seldenor.armor";
        internal const string UnarmoredId = "brasarex.seldenor.unarmored";
        internal const string BrawlerId = "brasarex.seldenor.tavernbrawler";
        internal const string TorchId = "brasarex.seldenor.torch";
        internal const string ShieldId = "brasarex.seldenor.shield";
        internal const string DualWieldId = "brasarex.seldenor.dualwield";
        internal const string IdolUsageId = "brasarex.seldenor.idolusage";
        internal const string BrewingId = "brasarex.seldenor.brewing";

        internal static Skills.SkillType Armor { get; private set; }
        internal static Skills.SkillType Unarmored { get; private set; }
        internal static Skills.SkillType Brawler { get; private set; }
        internal static Skills.SkillType Torch { get; private set; }
        internal static Skills.SkillType Shield { get; private set; }
        internal static Skills.SkillType DualWield { get; private set; }
        internal static Skills.SkillType IdolUsage { get; private set; }
        internal static Skills.SkillType Brewing { get; private set; }

        internal static bool Registered { get; private set; }

        // The skill type the game derives from an identifier.
        internal static Skills.SkillType TypeOf(string identifier)
        {
            // GetStableHashCode returns the same value for the same string on every run. Taking
            // the absolute value keeps the resulting type non-negative.
            return (Skills.SkillType)Math.Abs(identifier.GetStableHashCode());
        }

        internal static void Register()
        {
            // The types and key mappings are set before the try block, so they exist even if
            // registering with Jotunn fails.
            Armor = TypeOf(ArmorId);
            Unarmored = TypeOf(UnarmoredId);
            Brawler = TypeOf(BrawlerId);
            Torch = TypeOf(TorchId);
            Shield = TypeOf(ShieldId);
            DualWield = TypeOf(DualWieldId);
            IdolUsage = TypeOf(IdolUsageId);
            Brewing = TypeOf(BrewingId);

            SkillKeys.RegisterCustomKey(Armor, "armor");
            SkillKeys.RegisterCustomKey(Unarmored, "unarmored");
            SkillKeys.RegisterCustomKey(Brawler, "brawler");
            SkillKeys.RegisterCustomKey(Torch, "torch");
            SkillKeys.RegisterCustomKey(Shield, "shield");
            SkillKeys.RegisterCustomKey(DualWield, "dualwield");
            SkillKeys.RegisterCustomKey(IdolUsage, "idolusage");
            SkillKeys.RegisterCustomKey(Brewing, "brewing");

            try
            {
                Add(ArmorId, "Armor", "Rises when armour absorbs a blow. The straightforward half of the pair.");
                Add(UnarmoredId, "Unarmored", "Rises only when you take a hit with every armour slot empty. Brutal to start, and it accelerates the further you get.");
                Add(BrawlerId, "Tavern Brawler", "Improvised weapons out of your own inventory.");
                Add(TorchId, "Torch", "Fighting with fire in your hand, and what the flame does to what it touches.");
                Add(ShieldId, "Shield", "The shield as a weapon as much as a wall. Blocking still trains Blocking; this trains what you do next.");
                Add(DualWieldId, "Dual Wield", "Making the offhand earn its keep - a second weapon, a shield swung like one, or a torch. Rises every time the offhand contributes to a blow.");
                Add(IdolUsageId, "Idol Usage", "The powers you attune to at a shrine, and getting better at spending them. Rises when you use one, and slowly while one is running.");
                Add(BrewingId, "Brewing", "The fermenter and what comes out of it. Rises a little for loading a barrel and more for tapping one days later.");
                // This is set only after all eight calls to Add succeed. An exception partway
                // through leaves it false, even if some skills were already added.
                Registered = true;
                Log.Info("Registered 8 custom skills: Armor, Unarmored, Tavern Brawler, Torch, Shield, Dual Wield, Idol Usage, Brewing.");
            }
            catch (Exception e)
            {
                Log.Error("Could not register custom skills: " + e.Message);
                Log.Error("The custom skills will not appear. Everything else still works.");
            }
        }

        private static void Add(string identifier, string name, string description)
        {
            Jotunn.Managers.SkillManager.Instance.AddSkill(new Jotunn.Configs.SkillConfig
            {
                Identifier = identifier,
                Name = name,
                Description = description,
                IncreaseStep = 1f
            });
        }
    }
}
