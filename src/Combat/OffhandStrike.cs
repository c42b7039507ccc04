/*
 * Adds a share of the off-hand item's damage to each main-hand hit as it is being built, and every
 * few qualifying swings adds a second, larger share. OnMainHandHit gates on config, the off-hand
 * kind and item, a perk-derived share and a positive contribution. It then folds the damage into
 * the existing HitData through AddDamage and trains the off-hand skills from the regular amount.
 * The swing counter is the only shared state, and Reset zeroes it.
 */
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Progression;
using UnityEngine;

namespace Seldenor.Combat
{
    // The off hand answers the main hand: every main-hand hit carries a share
    // of the off-hand item's damage, scaled by what you've put points into,
    // and every few swings the strike comes twice.
    //
    // It writes into the hit in progress rather than making a new one, so the
    // extra damage travels with the swing it answered. The off hand's own
    // training still runs here, as damage on that swing rather than a hit of
    // its own.
    internal static class OffhandStrike
    {
        /// <summary>
        /// Counts only swings that got past every gate in OnMainHandHit, so it drives the
        /// double-strike cadence and nothing else.
        /// </summary>
        private static int _swings;

        // A relog or a fresh world is a fresh count.
        internal static void Reset() => _swings = 0;

        // Called by the main-hand damage wrap as it sets about a target. Returns
        // true when the swing carries something extra.
        internal static bool OnMainHandHit(Player player, Character target, HitData hit)
        {
            if (player == null || target == null || hit == null) return false;
            if (!ModConfig.DualWieldEnabled.Value) return false;

            // Kind is checked before the item is fetched because ShareFor and AddDamage both
            // branch on it.
            OffhandKind kind = Offhand.KindOf(player);
            if (kind == OffhandKind.Empty) return false;

            var item = Offhand.ItemOf(player);
            if (item == null) return false;

            PerkState state = PerkState.Current;
            float share = ShareFor(state, kind);
            if (share <= 0f) return false;

            // Contribution is computed at the item's own quality level, so the same perks give
            // more damage with a better off-hand item.
            float contribution = Offhand.ContributionFrom(item, kind, item.m_quality);
            if (contribution <= 0f) return false;

            // Example: ranks dw1 2 and dw2 1 give a share of 0.15, so a contribution of 40 adds 6
            // to the hit.
            _swings++;
            float amount = contribution * share;
            AddDamage(hit, item, kind, amount);
            // Dual wield is twins: the off hand comes round again on the beat.
            int cadence = Mathf.Max(1, ModConfig.DualWieldCadence.Value);
            // With a cadence of 3 the extra strike lands on counted swings 3, 6, 9 and so on; a
            // configured cadence below 1 is raised to 1, which makes every swing double.
            if (_swings % cadence == 0)
            {
                // The double strike lands a stronger share than the regular
                // off-hand one.
                AddDamage(hit, item, kind, contribution * ExtraShareFor(state, kind));
                // The double strike also fires a Hit trigger on the same hit and target, so
                // effects listening for hits can react to it.
                Seldenor.Effects.TriggerBus.Fire(
                    Seldenor.Effects.TriggerKind.Hit,
                    new Seldenor.Effects.TriggerContext
                    {
                        Target = target,
                        Hit = hit,
                        Skill = hit.m_skill
                    });
            }

            // The off hand's own training, banked against what it was worth that
            // swing.
            TrainOffhand(player, kind, amount);

            // True only when damage was added; every early return above leaves the hit untouched.
            return true;
        }

        /// <summary>
        /// Adds amount to the hit in place, so the extra damage goes wherever the main-hand hit
        /// goes.
        /// </summary>
        private static void AddDamage(HitData hit, ItemDrop.ItemData item, OffhandKind kind, float amount)
        {
            if (amount <= 0f) return;

            // A shield is what is strapped to you - blunt, no matter what was
            // carved into it.
            if (kind == OffhandKind.Shield)
            {
                hit.m_damage.m_blunt += amount;
                return;
            }

            // For weapons and torches the item's damage profile at its quality sets how the amount
            // is split among damage types.
            HitData.DamageTypes damage = item.GetDamage(item.m_quality, 1f);
            float total = damage.GetTotalDamage();
            // An item with no listed damage still adds its amount, as blunt.
            if (total <= 0f) { hit.m_damage.m_blunt += amount; return; }

            // Shaped like the thing carrying it, and scaled to what was dealt.
            float scale = amount / total;
            // Example: an item with slash 30 and fire 10 has a total of 40; an amount of 8 gives
            // scale 0.2, so 6 slash and 2 fire are added.
            hit.m_damage.m_blunt += damage.m_blunt * scale;
            hit.m_damage.m_slash += damage.m_slash * scale;
            hit.m_damage.m_pierce += damage.m_pierce * scale;
            hit.m_damage.m_fire += damage.m_fire * scale;
            hit.m_damage.m_frost += damage.m_frost * scale;
            hit.m_damage.m_lightning += damage.m_lightning * scale;
            hit.m_damage.m_poison += damage.m_poison * scale;
            hit.m_damage.m_spirit += damage.m_spirit * scale;
        }

        /// <summary>
        /// Sums 0.05 per rank of each Dual Wield node for weapons, 0.08 and 0.06 per rank of the
        /// shield nodes, and 0.08 per rank of the torch node; any other kind gets 0.
        /// </summary>
        private static float ShareFor(PerkState state, OffhandKind kind)
        {
            float share = 0f;
            switch (kind)
            {
                case OffhandKind.Weapon:
                    // Dual Wield itself.
                    share += 0.05f * state.GetRank("dw1");
                    share += 0.05f * state.GetRank("dw2");
                    break;

                case OffhandKind.Shield:
                    share += 0.08f * state.GetRank("sh5");
                    share += 0.06f * state.GetRank("sh2");
                    break;

                case OffhandKind.Torch:
                    share += 0.08f * state.GetRank("tr1");
                    break;
            }
            return share;
        }

        // The share on the second beat: two and a half times the regular one,
        // and never less than 15%.
        private static float ExtraShareFor(PerkState state, OffhandKind kind)
        {
            // Example: a share of 0.15 gives 0.375 here; a share of 0.04 would give 0.1, which is
            // raised to the 0.15 floor.
            return Mathf.Max(0.15f, ShareFor(state, kind) * 2.5f);
        }

        // The off hand trains what it is doing so it keeps doing it. It has to
        // be done by name, because the vanilla skill the hit is charged to is
        // the main hand's.
        private static void TrainOffhand(Player player, OffhandKind kind, float damage)
        {
            // Skips training when the custom skills are not registered, or when the amount is not
            // positive.
            if (!CustomSkills.Registered || damage <= 0f) return;
            // Example: 6 damage gives 0.3; each raise is held between 0.05 and 1.2, so 40 damage
            // is still 1.2.
            player.RaiseSkill(CustomSkills.DualWield, Mathf.Clamp(damage * 0.05f, 0.05f, 1.2f));

            if (kind == OffhandKind.Shield)
                player.RaiseSkill(CustomSkills.Shield, Mathf.Clamp(damage * 0.05f, 0.05f, 1.2f));
            else if (kind == OffhandKind.Torch)
                player.RaiseSkill(CustomSkills.Torch, Mathf.Clamp(damage * 0.04f, 0.05f, 1.2f));
        }
    }
}
