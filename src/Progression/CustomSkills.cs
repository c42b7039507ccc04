/*
 * Turns fifteen fixed identifier strings into skill types and registers each one with Jotunn's
 * SkillManager. Register must run before any feature reads the skill properties. Until then those
 * properties hold their default value and Registered is false, which every raising patch checks
 * first. Each type is a hash of its identifier, so the same string gives the same type on every
 * machine and every load. SkillKeys receives a short key for each type. If Jotunn throws partway
 * through, Registered stays false and the type properties keep the values already computed.
 */
using System;
using Jotunn.Configs;
using Jotunn.Managers;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Progression
{
    /// <summary>
    /// Seldenor's own skills, registered at runtime.
    ///
    /// Ids are stable forever - skill ids are saved into characters and
    /// renaming one leaves every existing character with garbage ticks.
    /// </summary>
    internal static class CustomSkills
    {
        /// <summary>
        /// Every type is derived from these strings. Changing one gives a different hash, and
        /// progress saved under the old type is no longer read as this skill.
        /// </summary>
        internal const string ArmorId      = "brasarex.seldenor.armor";
        internal const string UnarmoredId  = "brasarex.seldenor.unarmored";
        internal const string BrawlerId    = "brasarex.seldenor.tavernbrawler";
        internal const string TorchId      = "brasarex.seldenor.torch";
        internal const string ShieldId     = "brasarex.seldenor.shield";
        internal const string DualWieldId  = "brasarex.seldenor.dualwield";
        internal const string IdolUsageId  = "brasarex.seldenor.idolusage";
        internal const string BrewingId      = "brasarex.seldenor.brewing";
        internal const string HusbandryId    = "brasarex.seldenor.husbandry";
        internal const string AutomationistId = "brasarex.seldenor.automationist";
        internal const string DeepFryId      = "brasarex.seldenor.deepfry";
        internal const string SmokemasterId  = "brasarex.seldenor.smokemaster";
        internal const string OneHandId      = "brasarex.seldenor.onehand";
        internal const string TwoHandedId    = "brasarex.seldenor.twohanded";
        internal const string SwordAndBoardId = "brasarex.seldenor.swordandboard";

        /// <summary>
        /// These hold the default value until Register runs. They are assigned even when the Jotunn
        /// registration later fails.
        /// </summary>
        internal static Skills.SkillType Armor      { get; private set; }
        internal static Skills.SkillType Unarmored  { get; private set; }
        internal static Skills.SkillType Brawler    { get; private set; }
        internal static Skills.SkillType Torch      { get; private set; }
        internal static Skills.SkillType Shield     { get; private set; }
        internal static Skills.SkillType DualWield  { get; private set; }
        internal static Skills.SkillType IdolUsage  { get; private set; }
        internal static Skills.SkillType Brewing    { get; private set; }
        internal static Skills.SkillType Husbandry  { get; private set; }
        internal static Skills.SkillType Automationist { get; private set; }
        internal static Skills.SkillType DeepFry       { get; private set; }
        internal static Skills.SkillType Smokemaster   { get; private set; }
        internal static Skills.SkillType OneHand        { get; private set; }
        internal static Skills.SkillType TwoHanded      { get; private set; }
        internal static Skills.SkillType SwordAndBoard  { get; private set; }

        /// <summary>False until <see cref="Register"/> has succeeded; every
        /// skill feature checks it so the mod keeps working without them.</summary>
        internal static bool Registered { get; private set; }

        /// <summary>
        /// For example, a stable hash of -1234 gives skill type 1234, and so does a hash of 1234.
        /// </summary>
        internal static Skills.SkillType TypeOf(string identifier)
        {
            // GetStableHashCode can come back negative; Abs keeps the skill
            // type non-negative.
            return (Skills.SkillType)Math.Abs(identifier.GetStableHashCode());
        }

        /// <summary>
        /// Register works in three stages: it computes all types, gives each one a key in
        /// SkillKeys, then adds them to Jotunn. Only the last stage is inside the try.
        /// </summary>
        internal static void Register()
        {
            // Types are set first because both SkillKeys and the later patches read these
            // properties.
            Armor  = TypeOf(ArmorId);
            Unarmored = TypeOf(UnarmoredId);
            Brawler = TypeOf(BrawlerId);
            Torch  = TypeOf(TorchId);
            Shield = TypeOf(ShieldId);
            DualWield = TypeOf(DualWieldId);
            IdolUsage = TypeOf(IdolUsageId);
            Brewing = TypeOf(BrewingId);
            Husbandry = TypeOf(HusbandryId);
            Automationist = TypeOf(AutomationistId);
            DeepFry = TypeOf(DeepFryId);
            Smokemaster = TypeOf(SmokemasterId);
            OneHand = TypeOf(OneHandId);
            TwoHanded = TypeOf(TwoHandedId);
            SwordAndBoard = TypeOf(SwordAndBoardId);

            // Each key is a short lowercase name for its type. It is registered whether or not the
            // Jotunn step below succeeds.
            SkillKeys.RegisterCustomKey(Armor, "armor");
            SkillKeys.RegisterCustomKey(Unarmored, "unarmored");
            SkillKeys.RegisterCustomKey(Brawler, "brawler");
            SkillKeys.RegisterCustomKey(Torch, "torch");
            SkillKeys.RegisterCustomKey(Shield, "shield");
            SkillKeys.RegisterCustomKey(DualWield, "dualwield");
            SkillKeys.RegisterCustomKey(IdolUsage, "idolusage");
            SkillKeys.RegisterCustomKey(Brewing, "brewing");
            SkillKeys.RegisterCustomKey(Husbandry, "husbandry");
            SkillKeys.RegisterCustomKey(Automationist, "automationist");
            SkillKeys.RegisterCustomKey(DeepFry, "deepfry");
            SkillKeys.RegisterCustomKey(Smokemaster, "smokemaster");
            SkillKeys.RegisterCustomKey(OneHand, "onehand");
            SkillKeys.RegisterCustomKey(TwoHanded, "twohanded");
            SkillKeys.RegisterCustomKey(SwordAndBoard, "swordandboard");

            // A failure in any Add skips the remaining Adds, leaves Registered false, and keeps
            // the exception from reaching the caller.
            try
            {
                // The identifier passed here is the same constant that TypeOf hashed above.
                Add(ArmorId,
                    "Armor",
                    "Rises when armour absorbs a blow. The straightforward half of the pair.");

                Add(UnarmoredId,
                    "Unarmored",
                    "Rises only when you take a hit with every armour slot empty. Brutal to start, and it accelerates the further you get.");

                Add(BrawlerId,
                    "Tavern Brawler",
                    "Improvised weapons out of your own inventory.");

                Add(AutomationistId,
                    "Automationist",
                    "Rises every time a station you built finishes a batch - including the batches it finished while you were somewhere else.");

                Add(DeepFryId,
                    "Deep Fry Tactician",
                    "Rises on frying. What comes out of a fryer is always the next kind of the thing that went in.");

                Add(SmokemasterId,
                    "Smokemaster",
                    "Rises on smoking meat. Patience, applied to preservation.");

                Add(TorchId,
                    "Torch",
                    "Fighting with fire in your hand, and what the flame does to what it touches.");

                Add(ShieldId,
                    "Shield",
                    "The shield as a weapon as much as a wall. Blocking still trains Blocking; this trains what you do next.");

                Add(DualWieldId,
                    "Dual Wield",
                    "Making the offhand earn its keep - a second weapon, a shield swung like one, or a torch. Rises every time the offhand contributes to a blow.");

                Add(IdolUsageId,
                    "Idol Usage",
                    "The powers you attune to at a shrine, and getting better at spending them. Rises when you use one, and slowly while one is running.");

                Add(BrewingId,
                    "Brewing",
                    "The fermenter and what comes out of it. Rises a little for loading a barrel and more for tapping one days later. The meadery - bulk, cellars, recipe priority - is the outer wing of this tree, not a second skill competing for the same taps.");

                Add(HusbandryId,
                    "Husbandry",
                    "Taming and breeding. Rises when a creature finally trusts you, and more when two of them make a third.");

                Add(OneHandId,
                    "One Hand",
                    "One weapon, nothing in the other hand. The fast, mobile grip - it gives up a shield and a two-hander's reach for the freedom to move.");

                Add(TwoHandedId,
                    "Two Handed",
                    "Both hands on the haft. Reach, stagger and commitment: the swing you start is the swing you finish.");

                Add(SwordAndBoardId,
                    "Sword and Board",
                    "A weapon and a shield. Blocking still trains Blocking; this trains fighting from behind one.");

                // Set only after every Add has returned, so any feature that checks it sees all
                // skills in place.
                Registered = true;
                Log.Info("Registered 12 custom skills: " +
                         "Armor, Unarmored, Tavern Brawler, Torch, Shield, Dual Wield, Idol Usage, Brewing, Husbandry, One Hand, Two Handed, Sword and Board.");
            }
            catch (Exception exc)
            {
                // Only the message is logged, not the stack, and nothing is rethrown.
                Log.Error($"Could not register custom skills: {exc.Message}");
                Log.Error("The custom skills will not appear. Everything else still works.");
            }
        }

        /// <summary>
        /// Every skill uses an IncreaseStep of 1, so how fast each one rises comes only from the
        /// amounts callers pass to RaiseSkill.
        /// </summary>
        private static void Add(string identifier, string name, string description)
        {
            // Goes through the Jotunn SkillManager singleton, so this must run after Jotunn has
            // loaded.
            SkillManager.Instance.AddSkill(new SkillConfig
            {
                Identifier = identifier,
                Name = name,
                Description = description,
                IncreaseStep = 1f,
            });
        }
    }
}
