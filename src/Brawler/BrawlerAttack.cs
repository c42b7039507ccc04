/*
 * Turns a held inventory item into an improvised swing or throw. Execute checks the unlock, attack
 * state and stamina, then spends a flat stamina cost before any target is found. It builds a
 * damage profile from the item, scales it by skill, quality, crowd, throw and metal multipliers,
 * spherecasts for the nearest living character, and delivers a HitData to it. Consume then decides
 * the item's wear, break roll, possible drop and any stamina refund after a kill.
 */
using Seldenor.Kitchen;
using Seldenor.Progression;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Brawler
{
    // What a held item does when the brawler swings or throws it. Nothing
    // happens until the style is unlocked and the stamina is there.
    internal static class BrawlerAttack
    {
        // A stick's worth of reach.
        private const float SwingRange = 2.6f;
        /// <summary>
        /// The cast radius for a swing; a throw uses 0.6 instead.
        /// </summary>
        private const float SwingRadius = 1.4f;
        // What an improvised swing costs. Not the item's own stamina use - the
        // whole point of this style is that it works off the bearer, not the
        // kit.
        private const float StaminaPerUse = 12f;

        // A swing at whatever the brawler is facing. Hitting nothing is not a
        // wasted use, it is a miss: the stamina is spent either way, and the
        // item takes its wear on the miss too.
        internal static bool Swing(Player player, ItemDrop.ItemData item)
        {
            return Execute(player, item, false);
        }

        // Thrown where you're looking: the throw's own range, a narrower cast
        // and the thrown damage bonus.
        internal static bool Throw(Player player, ItemDrop.ItemData item)
        {
            return Execute(player, item, true);
        }

        private static bool Execute(Player player, ItemDrop.ItemData item, bool thrown)
        {
            if (player == null || item?.m_shared == null) return false;

            if (!BrawlerModifiers.Unlocked)
            {
                // Say what unlocks it.
                player.Message(MessageHud.MessageType.Center,
                    "Improvised weapons need the Tavern Brawler perk 'Anything Goes' (free at level 0 - open the perk panel with P)");
                return false;
            }

            // Refused mid-attack so uses cannot overlap.
            if (player.InAttack()) return false;
            if (!player.HaveStamina(StaminaPerUse))
            {
                player.Message(MessageHud.MessageType.Center, "Not enough stamina");
                return false;
            }

            // Spent before the target search, so a miss still costs stamina.
            player.UseStamina(StaminaPerUse);

            ImprovisedWeapon profile = ImprovisedWeapon.From(item);
            // What training governs this swing.
            Skills.SkillType governing = CookingCombat.Governs(item);
            // Each Scale multiplies the profile, so the order does not change the result.
            profile.Scale(CookingCombat.SkillMultiplier(player, item));
            profile.Scale(CookingCombat.QualityMultiplier(item));
            profile.Scale(BrawlerModifiers.CrowdMultiplier(player));
            if (thrown) profile.Scale(BrawlerModifiers.ThrownDamageMultiplier());
            if (profile.IsMetal) profile.Scale(BrawlerModifiers.MetalMultiplier());

            float range = thrown ? BrawlerModifiers.ThrowRange() : SwingRange;
            Character target = FindTarget(player, range, thrown ? 0.6f : SwingRadius, out Vector3 point);

            bool killed = false;
            if (target != null)
            {
                killed = ApplyHit(player, target, profile, item, point, governing);
                RaiseSkill(player, profile.Total, governing);
            }

            // Runs whether or not something was hit, so a miss still wears the item.
            Consume(player, item, thrown, killed, point, target == null);
            return true;
        }

        // The nearest living thing along the look - a spherecast rather than
        // a raycast because a stick's worth of leeway is the difference
        // between a swing that lands and one that aims through the troll.
        private static Character FindTarget(Player player, float range, float radius, out Vector3 point)
        {
            Vector3 eye = player.GetEyePoint();
            Vector3 look = player.GetLookDir();
            // If nothing is hit, the point stays at the full range along the look, which is where
            // a thrown item can drop.
            point = eye + look * range;

            RaycastHit[] hits = Physics.SphereCastAll(eye, radius, look, range);
            if (hits == null) return null;

            Character nearest = null;
            float nearestDist = float.MaxValue;
            // SphereCastAll returns hits in no guaranteed order, so the loop keeps the smallest
            // distance.
            foreach (RaycastHit hit in hits)
            {
                Character character = hit.collider != null
                    ? hit.collider.GetComponentInParent<Character>()
                    : null;
                // Colliders are mapped to their parent Character; the player itself and dead
                // characters are ignored.
                if (character == null || character == player || character.IsDead()) continue;
                if (hit.distance >= nearestDist) continue;
                nearest = character;
                nearestDist = hit.distance;
                point = hit.point;
            }
            return nearest;
        }

        private static bool ApplyHit(Player player, Character target,
            ImprovisedWeapon profile, ItemDrop.ItemData item, Vector3 point, Skills.SkillType governing)
        {
            HitData hit = new HitData();
            profile.WriteInto(hit);
            hit.m_point = point;
            hit.m_dir = (target.transform.position - player.transform.position).normalized;
            // Weight is the whole point of the style - more iron, more shove.
            hit.m_pushForce = profile.Weight * StaminaPerUse;
            // A blow from a frying pan is still a blow that can be blocked or
            // dodged.
            hit.m_blockable = true;
            hit.m_dodgeable = true;
            hit.m_ranged = false;
            hit.m_skill = governing;
            // Sets the player as the hit's attacker.
            hit.SetAttacker(player);
            if (profile.IsMetal && BrawlerModifiers.MetalStaggers)
                hit.m_staggerMultiplier = 3f;

            target.Damage(hit);

            Log.Debug($"Improvised hit with {item.m_shared.m_name} for {profile.Total:0.0}.");
            // The kill is read from the target's state right after Damage, and Consume uses it.
            return target.IsDead();
        }

        // The training it actually did, in the skill that governed the swing.
        private static void RaiseSkill(Player player, float damage, Skills.SkillType skill)
        {
            if (damage <= 0f) return;
            // Example: 20 damage gives 0.6; the raise is held between 0.05 and 1.2.
            player.RaiseSkill(skill, Mathf.Clamp(damage * 0.03f, 0.05f, 1.2f));
        }

        // How the held thing pays for the use. A kill may spare the item and
        // give stamina back; otherwise it wears - a thrown one fully - and a
        // thrown item that can break may land, whole, where it struck.
        private static void Consume(Player player, ItemDrop.ItemData item,
            bool thrown, bool killed, Vector3 point, bool missed)
        {
            // A kill with this modifier skips all wear and can refund stamina.
            if (killed && BrawlerModifiers.KillSparesItem)
            {
                float reward = BrawlerModifiers.KillStaminaReward();
                if (reward > 0f) player.AddStamina(reward);
                return;
            }

            // The break chance comes from the item, the Brawler skill level and a perk multiplier.
            float breakChance = ItemWear.BaseBreakChance(item,
                player.GetSkills().GetSkillLevel(CustomSkills.Brawler)) *
                               BrawlerModifiers.BreakChanceMultiplier();
            // A thrown item always takes a full use of wear; a swing passes the break chance.
            ItemWear.Use(player, item, thrown ? 1f : breakChance);

            if (!thrown || !ItemWear.CanBreak(item)) return;
            // The drop chance is the same break chance, held to 0..1; only one clone of a single
            // unit is dropped, slightly above the point.
            if (Random.value > Mathf.Clamp01(breakChance)) return;
            ItemDrop.ItemData dropped = item.Clone();
            dropped.m_stack = 1;
            ItemDrop.DropItem(dropped, 1, point + Vector3.up * 0.3f, Quaternion.identity);
        }

    }
}
