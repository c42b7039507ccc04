using Seldenor.Config;
using UnityEngine;

namespace Seldenor.Combat;

/// <summary>
/// Damage and stamina multipliers for one swing of an attack string, and whether it is the finisher.
/// </summary>
internal struct StringLink
{
    internal float Damage;
    internal float Stamina;
    internal bool IsFinisher;

    internal bool IsNeutral =>
        Mathf.Approximately(Damage, 1f) && Mathf.Approximately(Stamina, 1f) && !IsFinisher;

    internal static readonly StringLink Neutral = new() { Damage = 1f, Stamina = 1f };
}

internal static class AttackString
{
    internal const int Length = 3;

    /// <summary>
    /// What the swing at <paramref name="position"/> costs and hits with, for a skill at
    /// <paramref name="skillLevel"/> under <paramref name="weight"/>.
    ///
    /// Escalation is the bounded extra damage down a string, 35% on the finisher at level 100
    /// with an even weight. Economy is the stamina saved on the second swing, 20% at level 100
    /// with an even weight; the finisher always costs 10% more.
    /// </summary>
    internal static StringLink LinkAt(int position, float skillLevel, AttackStyleWeight weight)
    {
        if (position <= 0 || !ModConfig.AttackStringsEnabled.Value) return StringLink.Neutral;

        float k = Mathf.Clamp01(skillLevel / 100f);

        return ((position - 1) % Length + 1) switch
        {
            1 => new StringLink { Damage = 1f,                       Stamina = 1f                      },
            2 => new StringLink { Damage = 1f + .10f * k * weight.Escalation,
                                  Stamina = 1f - .20f * k * weight.Economy   },
            _ => new StringLink { Damage = 1f + .35f * k * weight.Escalation,
                                  Stamina = 1.10f,                        IsFinisher = true }
        };
    }

    /// <summary>Where in the string the next attack lands.</summary>
    internal static int Position => Effects.Handlers.ComboCounter.Current;

    /// <summary>True if the next swing is the finisher.</summary>
    internal static bool NextFinishes => Position % Length + 1 == Length;
}

/// <summary>How a string is weighted, from the attack style.</summary>
internal struct AttackStyleWeight
{
    internal float Escalation;
    internal float Economy;

    internal static readonly AttackStyleWeight Even = new() { Escalation = 1f, Economy = 1f };
}

internal static class AttackStringDriver
{
    /// <summary>Stamina scale of the swing in flight.</summary>
    internal static float PendingStaminaScale { get; private set; } = 1f;

    internal static void Reset() => PendingStaminaScale = 1f;

    internal static void Apply(Player player, HitData hit, int position)
    {
        if (player == null || hit == null) return;

        float skill = player.GetSkillLevel(hit.m_skill);
        StringLink link = AttackString.LinkAt(position, skill, WeightFor(hit.m_skill));

        PendingStaminaScale = link.Stamina;

        if (!Mathf.Approximately(link.Damage, 1f))
            hit.m_damage.Modify(link.Damage);

        if (link.IsFinisher)
            Effects.TriggerBus.Fire(Effects.TriggerKind.Stagger, new Effects.TriggerContext
                { Hit = hit, Skill = hit.m_skill });
    }

    private static AttackStyleWeight WeightFor(Skills.SkillType skill)
    {
        var style = Seldenor.Styles.StyleDirector.StyleFor(skill);
        return style switch
        {
            Seldenor.Styles.AttackStyle.Wide   => new AttackStyleWeight { Escalation = .70f, Economy = 1.35f },
            Seldenor.Styles.AttackStyle.Narrow => new AttackStyleWeight { Escalation = 1.35f, Economy = .70f },
            _                                    => AttackStyleWeight.Even
        };
    }

    /// <summary>
    /// The bonus a few string-touching perks add when the finisher lands. Returns 0 when the
    /// perk is not taken or the swing is not a finish.
    /// </summary>
    internal static float BonusForNode(string nodeId, int position)
    {
        int rank = Seldenor.Core.PerkState.Current.GetRank(nodeId);
        if (rank <= 0) return 0f;

        bool finisher = (position - 1) % AttackString.Length + 1 == AttackString.Length;
        if (!finisher) return 0f;

        return nodeId switch
        {
            "kn6"  => rank == 1 ? 20f : 35f,
            "uw12" => 0f,
            _ => 0f
        };
    }
}

/// <summary>
/// Scales the stamina of the local player's next swing in the string, where the game
/// computes it: Attack.GetAttackStamina.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(Attack), "GetAttackStamina")]
internal static class AttackStringStamina
{
    [HarmonyLib.HarmonyPostfix]
    private static void Postfix(Attack __instance, ref float __result)
    {
        if (__result <= 0f || !ModConfig.AttackStringsEnabled.Value) return;

        Player player = Player.m_localPlayer;
        if (player == null) return;

        Character owner = HarmonyLib.Traverse.Create(__instance).Field<Character>("m_character").Value;
        if (owner == null || owner != player) return;

        Skills.SkillType skill = SkillOfCurrentWeapon(player);
        if (skill == Skills.SkillType.None) return;

        StringLink link = AttackString.LinkAt(
            Effects.Handlers.ComboCounter.Current + 1, player.GetSkillLevel(skill), WeightFor(skill));

        if (!Mathf.Approximately(link.Stamina, 1f))
            __result *= link.Stamina;
    }

    private static Skills.SkillType SkillOfCurrentWeapon(Player player)
    {
        ItemDrop.ItemData weapon = player.GetCurrentWeapon();
        return weapon?.m_shared != null ? weapon.m_shared.m_skillType : Skills.SkillType.None;
    }

    private static AttackStyleWeight WeightFor(Skills.SkillType skill)
    {
        var style = Seldenor.Styles.StyleDirector.StyleFor(skill);
        return style switch
        {
            Seldenor.Styles.AttackStyle.Wide   => new AttackStyleWeight { Escalation = .70f, Economy = 1.35f },
            Seldenor.Styles.AttackStyle.Narrow => new AttackStyleWeight { Escalation = 1.35f, Economy = .70f },
            _                                    => AttackStyleWeight.Even
        };
    }
}
