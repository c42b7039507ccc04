using Seldenor.Config;
using UnityEngine;

namespace Seldenor.Combat;

/// <summary>
/// Dual wield: adds the offhand's share of damage to a main-hand hit and trains the offhand
/// skills. This is an addition to a strike, not a second strike.
/// </summary>
internal static class OffhandStrike
{
    /// <summary>Main-hand hits the offhand has joined, for the cadence strike.</summary>
    private static int _swings;

    /// <summary>Starts the cadence count over.</summary>
    internal static void Reset() => _swings = 0;

    /// <summary>
    /// The main-hand swing, and whether the offhand joined it.
    ///
    /// False means there is nothing to do (the common path: nothing in the other hand).
    /// True means the offhand added its damage and dual wield has been trained; the caller
    /// still owns all the hit and proc accounting, because this is an addition to a strike,
    /// not a second strike.
    /// </summary>
    internal static bool OnMainHandHit(Player player, Character target, HitData hit)
    {
        if (player == null || target == null || hit == null) return false;
        if (!ModConfig.DualWieldEnabled.Value)               return false;          

        OffhandKind kind = Offhand.KindOf(player);
        if (kind == OffhandKind.Empty) return false;

        ItemDrop.ItemData item = Offhand.ItemOf(player);
        if (item == null) return false;

        Core.PerkState state = Core.PerkState.Current;
        float share = ShareFor(state, kind);
        if (share <= 0f) return false;                  // no perk ranks for this kind of offhand

        float contribution = Offhand.ContributionFrom(item, kind, item.m_quality);
        if (contribution <= 0f) return false;

        _swings++;
        float added = contribution * share;
        AddDamage(hit, item, kind, added);

        // The cadence strike: every cadence-th joined swing adds a larger share to the same
        // hit and fires a hit trigger.
        int cadence = UnityEngine.Mathf.Max(1, ModConfig.DualWieldCadence.Value);
        if (_swings % cadence == 0)
        {
            AddDamage(hit, item, kind, contribution * ExtraShareFor(state, kind));
            Effects.TriggerBus.Fire(Effects.TriggerKind.Hit, new Effects.TriggerContext
                { Target = target, Hit = hit, Skill = hit.m_skill });
        }

        TrainOffhand(player, kind, added);
        return true;
    }

    /// <summary>
    /// Adds a damage figure spread across the hit proportionally to what the item itself deals.
    /// A shield's share goes in blunt; everything else copies the item's own mix.
    /// </summary>
    private static void AddDamage(HitData hit, ItemDrop.ItemData item, OffhandKind kind, float amount)
    {
        if (amount <= 0f) return;

        if (kind == OffhandKind.Shield)
        {
            hit.m_damage.m_blunt += amount;
            return;
        }

        HitData.DamageTypes d = item.GetDamage(item.m_quality, 1f);
        float total = d.GetTotalDamage();

        if (total <= 0f) { hit.m_damage.m_blunt += amount; return; }

        float scale = amount / total;
        hit.m_damage.m_blunt     += d.m_blunt     * scale;
        hit.m_damage.m_slash     += d.m_slash     * scale;
        hit.m_damage.m_pierce    += d.m_pierce    * scale;
        hit.m_damage.m_fire      += d.m_fire      * scale;
        hit.m_damage.m_frost     += d.m_frost     * scale;
        hit.m_damage.m_lightning += d.m_lightning * scale;
        hit.m_damage.m_poison    += d.m_poison    * scale;
        hit.m_damage.m_spirit    += d.m_spirit    * scale;
    }

    private static float ShareFor(Core.PerkState state, OffhandKind kind)
    {
        float s = 0f;
        switch (kind)
        {
            case OffhandKind.Weapon:
                s += .05f * state.GetRank("dw1")
                   + .05f * state.GetRank("dw2");
                break;
            case OffhandKind.Shield:
                s += .08f * state.GetRank("sh5")
                   + .06f * state.GetRank("sh2");
                break;
            case OffhandKind.Torch:
                s += .08f * state.GetRank("tr1");
                break;
        }
        return s;
    }

    /// <summary>The cadence strike delivers more than a plain swing.</summary>
    private static float ExtraShareFor(Core.PerkState state, OffhandKind kind) =>
        UnityEngine.Mathf.Max(.15f, ShareFor(state, kind) * 2.5f);

    /// <summary>
    /// Raises the dual-wield skill, and the shield or torch skill for those offhands, by a
    /// share of the added damage clamped to 0.05..1.2. Only for hits that added something.
    /// </summary>
    private static void TrainOffhand(Player player, OffhandKind kind, float damage)
    {
        if (!Progression.CustomSkills.Registered || damage <= 0f) return;

        player.RaiseSkill(Progression.CustomSkills.DualWield,
            UnityEngine.Mathf.Clamp(damage * .05f, .05f, 1.2f));

        switch (kind)
        {
            case OffhandKind.Shield:
                player.RaiseSkill(Progression.CustomSkills.Shield,
                    UnityEngine.Mathf.Clamp(damage * .05f, .05f, 1.2f));
                break;
            case OffhandKind.Torch:
                player.RaiseSkill(Progression.CustomSkills.Torch,
                    UnityEngine.Mathf.Clamp(damage * .04f, .05f, 1.2f));
                break;
        }
    }
}

/// <summary>
/// Shapes the local player's projectiles as they are set up: speed, damage, drop and pierce.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
internal static class Projectiles
{
    internal static int ShotsShapedThisSession { get; private set; }

    /// <summary>True for the local player's shots.</summary>
    private static bool IsOurs(Character owner)
        => owner != null && owner == Player.m_localPlayer;

    [HarmonyLib.HarmonyPrefix]
    private static void Prefix(Character owner, ref UnityEngine.Vector3 velocity, HitData hitData)
    {
        if (!IsOurs(owner) || hitData == null) return;

        var slot = hitData.m_skill;

        // Speed scales the launch velocity.
        float speed = Effects.EffectAggregator.Pct(Effects.EffectKind.ProjectileSpeedPct, slot);
        if (speed != 0f)
        {
            float f = 1f + speed / 100f;
            velocity *= f < 0f ? 0f : f;
        }

        // Damage scales the hit the projectile carries.
        float dmg = Effects.EffectAggregator.Pct(Effects.EffectKind.ProjectileDamagePct, slot);
        if (dmg != 0f)
        {
            float f = 1f + dmg / 100f;
            hitData.m_damage.Modify(f < 0f ? 0f : f);
        }
    }

    [HarmonyLib.HarmonyPostfix]
    private static void Postfix(Projectile __instance, Character owner, HitData hitData)
    {
        if (__instance == null || !IsOurs(owner) || hitData == null) return;

        var slot = hitData.m_skill;
        bool shaped = false;

        // Drop scales the projectile's own gravity.
        float drop = Effects.EffectAggregator.Pct(Effects.EffectKind.ProjectileDropPct, slot);
        if (drop != 0f && __instance.m_gravity != 0f)
        {
            float f = 1f + drop / 100f;
            __instance.m_gravity *= f < 0f ? 0f : f;
            shaped = true;
        }

        // Pierce: roll once here, not per impact, because one projectile hits many things.
        float pierce = Effects.EffectAggregator.Pct(Effects.EffectKind.ProjectilePiercePct, slot);
        if (pierce > 0f)
        {
            if (pierce >= 100f || UnityEngine.Random.Range(0f, 100f) < pierce)
            {
                __instance.m_onlyStopOnTerrain = true;
                shaped = true;
            }
        }

        if (shaped) ShotsShapedThisSession++;
    }
}
