/*
 * Runs one improvised attack with an inventory item. It first checks the unlock, the attack state
 * and stamina. It then builds a damage profile from the item and scales it by skill, quality,
 * crowd, throw and metal multipliers. Next it sphere-casts along the look direction for the
 * nearest living character and applies the hit, and finally it wears or breaks the item. Swing and
 * Throw differ only in range, cast radius, the thrown multiplier and how the item is consumed.
 * Execute returns true once stamina is spent, whether or not anything was hit.
 */
using Seldenor.Combat;
using Seldenor.Kitchen;
using Seldenor.Progression;
using UnityEngine;

namespace Seldenor.Brawler
{
    /// <summary>
    /// The Tavern Brawler attack. Any inventory item becomes the weapon: the hit is
    /// built from the item itself, modifiers are added on top, and the item wears.
    /// </summary>
    internal static class BrawlerAttack
    {
        private const float SwingRange = 2.6f;
        private const float SwingRadius = 1.4f;
        private const float StaminaPerUse = 12f;

        internal static bool Swing(Player player, ItemDrop.ItemData item) =>
            Execute(player, item, false);

        internal static bool Throw(Player player, ItemDrop.ItemData item) =>
            Execute(player, item, true);

        private static bool Execute(Player player, ItemDrop.ItemData item, bool thrown)
        {
            if (player == null || item?.m_shared == null) return false;

            if (!BrawlerModifiers.Unlocked)
            {
                player.Message(MessageHud.MessageType.Center, "You have no idea how to fight with that");
                return false;
            }
            if (player.InAttack()) return false;

            if (!player.HaveStamina(StaminaPerUse))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_encumbered");
                return false;
            }
            // Stamina is spent before the target search, so a miss still costs it.
            player.UseStamina(StaminaPerUse);

            ImprovisedWeapon profile = ImprovisedWeapon.From(item);
            Skills.SkillType governing = CookingCombat.Governs(item);

            profile.Scale(CookingCombat.SkillMultiplier(player, item));
            profile.Scale(CookingCombat.QualityMultiplier(item));
            profile.Scale(BrawlerModifiers.CrowdMultiplier(player));
            if (thrown) profile.Scale(BrawlerModifiers.ThrownDamageMultiplier());
            // Example: multipliers of 1.1 for skill, 1.0 for quality, 1.1 for crowd and 1.25 for
            // throwing scale 10 blunt to about 15.1.
            if (profile.IsMetal) profile.Scale(BrawlerModifiers.MetalMultiplier());

            float range = thrown ? BrawlerModifiers.ThrowRange() : SwingRange;
            // Throws cast a narrower 0.6 sphere than the 1.4 swing radius. point stays at the far
            // end of the cast when nothing is hit.
            Character target = FindTarget(player, range, thrown ? 0.6f : SwingRadius, out Vector3 point);

            bool killed = false;
            if (target != null)
            {
                killed = ApplyHit(player, target, profile, item, point, governing);
                RaiseSkill(player, profile.Total, governing);
            }

            // Consume runs on a miss as well, so an empty attack still costs the item wear or a
            // break roll.
            Consume(player, item, thrown, killed, point, target == null);
            return true;
        }

        private static Character FindTarget(Player player, float range, float radius, out Vector3 point)
        {
            Vector3 eye = player.GetEyePoint();
            Vector3 dir = player.GetLookDir();
            point = eye + dir * range;

            // The loop keeps the nearest valid character by hit distance and records that hit's
            // point.
            RaycastHit[] hits = Physics.SphereCastAll(eye, radius, dir, range);
            if (hits == null) return null;

            Character best = null;
            float bestDist = float.MaxValue;
            foreach (RaycastHit hit in hits)
            {
                Character candidate = hit.collider != null ? hit.collider.GetComponentInParent<Character>() : null;
                // GetComponentInParent lets a hit on any child collider count for its character.
                // The attacker and dead characters are skipped.
                if (candidate == null || candidate == player || candidate.IsDead()) continue;
                if (hit.distance >= bestDist) continue;

                best = candidate;
                bestDist = hit.distance;
                point = hit.point;
            }
            return best;
        }

        /// <summary>
        /// Returns true when the hit killed the target.
        /// </summary>
        private static bool ApplyHit(Player player, Character target, ImprovisedWeapon profile,
            ItemDrop.ItemData item, Vector3 point, Skills.SkillType governing)
        {
            HitData hit = new HitData();
            profile.WriteInto(hit);
            hit.m_point = point;
            hit.m_dir = (target.transform.position - player.transform.position).normalized;
            // Push force is item weight times the 12 stamina cost; a weight-2 item pushes with 24.
            hit.m_pushForce = profile.Weight * StaminaPerUse;
            hit.m_blockable = true;
            hit.m_dodgeable = true;
            hit.m_ranged = false;
            hit.m_skill = governing;
            hit.SetAttacker(player);

            // With any tb6 rank, a metal item sets the stagger multiplier to 3.
            if (profile.IsMetal && BrawlerModifiers.MetalStaggers)
                hit.m_staggerMultiplier = 3f;

            target.Damage(hit);

            string name = item.m_shared.m_name;
            Util.Log.Debug($"Improvised hit with {name} for {profile.Total:0.0}.");

            return target.IsDead();
        }

        private static void RaiseSkill(Player player, float damage, Skills.SkillType skill)
        {
            if (damage <= 0f) return;
            // Skill gain is 3% of total damage, clamped to between 0.05 and 1.2. For example, 20
            // damage raises the skill by 0.6, and 50 damage is capped at 1.2.
            player.RaiseSkill(skill, Mathf.Clamp(damage * 0.03f, 0.05f, 1.2f));
        }

        private static void Consume(Player player, ItemDrop.ItemData item, bool thrown,
            bool killed, Vector3 point, bool missed)
        {
            // With the kill perk, a kill refunds stamina and skips all wear and breakage.
            if (killed && BrawlerModifiers.KillSparesItem)
            {
                float reward = BrawlerModifiers.KillStaminaReward();
                if (reward > 0f) player.AddStamina(reward);
                return;
            }

            // A swing connects deliberately. A throw is what risks the weapon.
            float level = player.GetSkills().GetSkillLevel(CustomSkills.Brawler);
            // Example: a weight-1 item at skill 50 has a base chance of 0.42/sqrt(1.5)*0.8, about
            // 0.27. The tb2 multiplier of 0.5 at rank 3 brings it to about 0.14.
            float baseChance = ItemWear.BaseBreakChance(item, level);
            float chance = baseChance * BrawlerModifiers.BreakChanceMultiplier();

            // Throws pass a chance of 1, so a thrown item without durability is always removed by
            // Use, and a durable one always wears. Swings roll the computed chance. A thrown
            // breakable item then gets a second roll at that chance to leave one copy on the
            // ground at the impact point.
            ItemWear.Use(player, item, thrown ? 1f : chance);

            if (!thrown || !ItemWear.CanBreak(item)) return;
            if (Random.value > Mathf.Clamp01(chance)) return;

            // A copy of the thrown item lands at the impact point.
            ItemDrop.ItemData debris = item.Clone();
            debris.m_stack = 1;
            ItemDrop.DropItem(debris, 1, point + Vector3.up * 0.3f, Quaternion.identity);
        }
    }
}
