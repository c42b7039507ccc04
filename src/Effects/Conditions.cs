/*
 * Answers whether a player condition holds, both for perk clauses and for requirement checks, and
 * gives the count multiplier for proximity-scaled clauses. Tick must run every frame with the
 * frame time, because it builds the standing-still and running timers and ages the proximity cache
 * that the gates read. Most gates query the player or the game directly. Proximity gates share one
 * cached scan of nearby characters, and the "recently" gates ask TriggerBus whether a trigger
 * fired within a time window. Reset clears the timers and forces the next proximity query to
 * rescan.
 */
using System.Collections.Generic;
using Seldenor.Combat;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Effects
{
    /// <summary>
    /// The gating conditions a clause can require, and the multiplier some of them imply.
    ///
    /// Every condition is derived from state the game already exposes (equipped gear, health,
    /// stamina, status effects, environment, position, nearby characters) or that the mod
    /// records itself.
    /// </summary>
    internal static class Conditions
    {
        // ------------------------------------------------------------------ running state

        private static float _stillFor;
        /// <summary>
        /// Seconds of continuous running, back to zero on any tick where the player is not running.
        /// </summary>
        private static float _runningFor;
        private static Vector3 _lastPosition;

        internal static void Tick(Player player, float dt)
        {
            if (player == null) { return; }

            Vector3 here = player.transform.position;
            // The squared-distance threshold of 0.0004 means that moving less than 0.02 units
            // since the last tick counts as standing still.
            if ((here - _lastPosition).sqrMagnitude < 0.0004f)
            {
                _stillFor += dt;
            }
            else
            {
                _stillFor = 0f;
            }
            _lastPosition = here;

            if (player.IsRunning())
            {
                _runningFor += dt;
            }
            else
            {
                _runningFor = 0f;
            }

            // Aging the cache here is what lets ScanIfStale rerun once ProximityInterval has
            // passed.
            _proximityAge += dt;
        }

        // ------------------------------------------------------------------ scale (not a gate)

        /// <summary>
        /// For <see cref="ConverterKind.ScaleByCondition"/>: the count of nearby enemies or allies,
        /// capped at ConditionMax when one is set.
        /// </summary>
        internal static float Multiplier(EffectSpec spec, Player player)
        {
            // A non-scaling clause, or a missing player, multiplies by 1.
            if (!spec.ConditionScales || player == null) { return 1f; }

            switch (spec.Condition)
            {
                case ConditionKind.EnemiesNearby:
                {
                    float n = NearbyEnemies(player, spec);
                    // Example: 5 enemies with ConditionMax 3 gives 3, no cap gives 5, and no
                    // enemies gives 0.
                    return spec.ConditionMax > 0f ? Mathf.Min(n, spec.ConditionMax) : n;
                }
                case ConditionKind.AlliesNearby:
                {
                    float n = NearbyAllies(player, spec);
                    return spec.ConditionMax > 0f ? Mathf.Min(n, spec.ConditionMax) : n;
                }
                default:
                    return 1f;
            }
        }

        // ------------------------------------------------------------------ gate

        /// <summary>
        /// Requirement-check form: a condition kind and its parameter without an EffectSpec around
        /// them. Same evaluation as the EffectSpec form.
        /// </summary>
        internal static bool Holds(ConditionKind kind, float value, string text, Player player)
        {
            if (kind == ConditionKind.Always) { return true; }
            // The temporary EffectSpec carries the text that HasStatusEffect reads, and its other
            // fields keep their defaults.
            var shim = new EffectSpec { Condition = kind, ConditionValue = value, ConditionText = text ?? string.Empty };
            return One(kind, value, shim, player);
        }

        internal static bool Holds(EffectSpec spec, Player player)
        {
            // Both conditions must hold, and the second reuses the same spec's text, radius and
            // scaling flag with its own value.
            if (!One(spec.Condition, spec.ConditionValue, spec, player)) { return false; }
            return spec.Condition2 == ConditionKind.Always
                || One(spec.Condition2, spec.Condition2Value, spec, player);
        }

        private static bool One(ConditionKind kind, float value, EffectSpec spec, Player player)
        {
            // Always passes before the null check, so an unconditional clause holds even without a
            // player.
            if (kind == ConditionKind.Always) { return true; }
            if (player == null) { return false; }

            switch (kind)
            {
                // ---- equipment ----
                case ConditionKind.Unarmored:       return Equipment.IsUnarmored(player);
                case ConditionKind.Armored:         return !Equipment.IsUnarmored(player);
                case ConditionKind.EmptyHanded:     return Equipment.IsEmptyHanded(player);
                case ConditionKind.FullArmorSet:    return Equipment.IsFullMatchedSet(player);
                case ConditionKind.ShieldEquipped:  return Equipment.HasShield(player);
                case ConditionKind.NoShield:        return !Equipment.HasShield(player);
                case ConditionKind.TorchEquipped:   return Equipment.HasTorch(player);
                case ConditionKind.TwoHanded:       return Equipment.IsTwoHanded(player);
                case ConditionKind.OneHanded:       return Equipment.IsOneHanded(player);
                case ConditionKind.DualWielding:    return Offhand.IsDualWielding(player);
                case ConditionKind.OffhandFull:     return Offhand.KindOf(player) != OffhandKind.Empty;
                case ConditionKind.TrinketEquipped: return Equipment.HasTrinket(player);

                // ---- vitals ----
                case ConditionKind.HealthBelow: return HealthPercent(player) < value;
                case ConditionKind.HealthAbove: return HealthPercent(player) > value;
                // Compares against 99.5 rather than 100, so a player a fraction below maximum
                // health still counts as full.
                case ConditionKind.FullHealth:  return HealthPercent(player) >= 99.5f;
                // The game gives stamina and eitr as 0 to 1, so they are scaled by 100: a value of
                // 30 means below 30 percent.
                case ConditionKind.StaminaBelow: return player.GetStaminaPercentage() * 100f < value;
                case ConditionKind.StaminaAbove: return player.GetStaminaPercentage() * 100f > value;
                case ConditionKind.EitrBelow:    return player.GetEitrPercentage() * 100f < value;
                case ConditionKind.EitrAbove:    return player.GetEitrPercentage() * 100f > value;

                // ---- posture ----
                case ConditionKind.StandingStill: return _stillFor >= Mathf.Max(0.1f, value);
                case ConditionKind.Running:       return _runningFor >= Mathf.Max(0f, value);
                case ConditionKind.Crouching:     return player.IsCrouching();
                case ConditionKind.Swimming:      return player.IsSwimming();
                case ConditionKind.Airborne:      return !player.IsOnGround();
                case ConditionKind.Blocking:      return player.IsBlocking();

                // ---- world ----
                case ConditionKind.Sheltered:  return player.InShelter();
                case ConditionKind.Wet:        return HasVanilla(player, SEMan.s_statusEffectWet);
                case ConditionKind.Cold:       return HasVanilla(player, SEMan.s_statusEffectCold) || HasVanilla(player, SEMan.s_statusEffectFreezing);
                case ConditionKind.Rested:     return HasVanilla(player, SEMan.s_statusEffectRested);
                case ConditionKind.Burning:    return HasVanilla(player, SEMan.s_statusEffectBurning);
                case ConditionKind.Encumbered: return HasVanilla(player, SEMan.s_statusEffectEncumbered);
                // Carry is a percentage of maximum carry weight: with a value of 80, CarryOver
                // passes at 81 percent.
                case ConditionKind.CarryOver:  return CarryFraction(player) * 100f > value;
                case ConditionKind.CarryUnder: return CarryFraction(player) * 100f < value;
                case ConditionKind.Night:      return EnvMan.IsNight();
                case ConditionKind.Day:        return EnvMan.IsDay();
                case ConditionKind.HasStatusEffect: return HasNamed(player, spec.ConditionText);

                // ---- proximity ----
                // A scaling clause always passes the gate; the count becomes its multiplier instead.
                case ConditionKind.EnemiesNearby:
                    return spec.ConditionScales || NearbyEnemies(player, spec) >= Threshold(value);
                case ConditionKind.AlliesNearby:
                    return spec.ConditionScales || NearbyAllies(player, spec) >= Threshold(value);
                case ConditionKind.Alone:
                    // Alone counts allies only, so enemies nearby do not matter.
                    return NearbyAllies(player, spec) == 0;
                case ConditionKind.Intoxicated:
                    return IsIntoxicated(player);

                // ---- trigger reports ----
                case ConditionKind.RecentlyKilled:   return Within(TriggerKind.Kill, value);
                case ConditionKind.RecentlyDamaged:  return Within(TriggerKind.TookDamage, value);
                case ConditionKind.RecentlyParried:  return Within(TriggerKind.Parried, value);
                case ConditionKind.RecentlyBlocked:  return Within(TriggerKind.Blocked, value);
                case ConditionKind.RecentlyDodged:   return Within(TriggerKind.Dodged, value);
                case ConditionKind.RecentlyBuilt:    return Within(TriggerKind.Built, value);
                case ConditionKind.RecentlyCrafted:  return Within(TriggerKind.Crafted, value);
                case ConditionKind.RecentlyBrewed:   return Within(TriggerKind.Brewed, value);
                case ConditionKind.PowerActive:          return Progression.GuardianPowers.IsActive(player);
                // Ready means no power is active and its cooldown is at or below zero.
                case ConditionKind.PowerReady:           return !Progression.GuardianPowers.IsActive(player) && player.m_guardianPowerCooldown <= 0f;

                // Unknown kinds pass, so a condition without a case here never blocks a clause.
                default:
                    return true;
            }
        }

        /// <summary>Whether the trigger fired within the window; no window given means 5 seconds.</summary>
        private static bool Within(TriggerKind kind, float seconds) => TriggerBus.Within(kind, seconds > 0f ? seconds : 5f);

        private static bool HasNamed(Player player, string name)
        {
            if (string.IsNullOrEmpty(name)) { return false; }
            SEMan sem = player.GetSEMan();
            if (sem == null) { return false; }
            List<StatusEffect> effects = sem.GetStatusEffects();
            if (effects == null) { return false; }
            foreach (StatusEffect effect in effects)
            {
                if (effect == null) { continue; }
                if (Matches(effect, name)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// A single list reused by every scan, cleared before and after each use.
        /// </summary>
        private readonly static List<Character> Scratch = new List<Character>();

        /// <summary>How often, in seconds, the proximity scan is allowed to rerun.</summary>
        private const float ProximityInterval = 0.5f;

        /// <summary>
        /// The scan radius for a clause that names none.
        /// </summary>
        private const float DefaultRadius = 12f;

        /// <summary>
        /// Starting at the interval makes the very first query scan.
        /// </summary>
        private static float _proximityAge = ProximityInterval;
        private static float _scannedRadius;
        private static int _enemiesNear;
        private static int _alliesNear;

        /// <summary>
        /// Rescan the characters around the player when the last scan is stale or had another radius.
        /// Players and tamed creatures count as allies; every other living character as an enemy.
        /// </summary>
        private static void ScanIfStale(Player player, float radius)
        {
            // Example: a 12 m result younger than 0.5 seconds serves another 12 m query, while an
            // 8 m or a 20 m query rescans at once.
            if (_proximityAge < ProximityInterval && radius == _scannedRadius) { return; }

            _proximityAge = 0f;
            _scannedRadius = radius;
            _enemiesNear = 0;
            _alliesNear = 0;

            Scratch.Clear();
            Character.GetCharactersInRange(player.transform.position, radius, Scratch);
            foreach (Character c in Scratch)
            {
                // Dead characters and the player itself are not counted.
                if (c == null || c.IsDead() || c == player) { continue; }
                // Other players and tamed creatures are allies, and every other living character,
                // whatever its kind, counts as an enemy.
                if (c.IsPlayer() || c.IsTamed())
                {
                    _alliesNear++;
                }
                else
                {
                    _enemiesNear++;
                }
            }
            // Clearing afterwards means the list holds no character references between scans.
            Scratch.Clear();
        }

        private static float RadiusOf(EffectSpec spec) => spec.ConditionRadius > 0f ? spec.ConditionRadius : DefaultRadius;

        private static int NearbyEnemies(Player player, EffectSpec spec)
        {
            ScanIfStale(player, RadiusOf(spec));
            return _enemiesNear;
        }

        private static int NearbyAllies(Player player, EffectSpec spec)
        {
            ScanIfStale(player, RadiusOf(spec));
            return _alliesNear;
        }

        /// <summary>
        /// Example: a value of 2.6 rounds to a threshold of 3, and a value of 0 or below asks for
        /// at least one.
        /// </summary>
        private static int Threshold(float value) => value > 0f ? Mathf.RoundToInt(value) : 1;

        /// <summary>
        /// Health as a percentage, with the divide guarded once instead of at every call site.
        /// </summary>
        private static float HealthPercent(Player player)
        {
            float max = player.GetMaxHealth();
            // Zero maximum health reads as 100 percent, so HealthBelow fails and FullHealth
            // passes.
            return max > 0f ? player.GetHealth() / max * 100f : 100f;
        }

        private static float CarryFraction(Player player)
        {
            Inventory inv = player.GetInventory();
            if (inv == null) { return 0f; }
            float capacity = player.GetMaxCarryWeight();
            // Zero capacity reads as 0 percent.
            return capacity > 0f ? inv.GetTotalWeight() / capacity : 0f;
        }

        private static bool HasVanilla(Player player, int nameHash)
        {
            SEMan sem = player.GetSEMan();
            return sem != null && sem.HaveStatusEffect(nameHash);
        }

        // ------------------------------------------------------------------ intoxication

        /// <summary>
        /// Whether a status effect's name contains the fragment, ignoring case.
        /// </summary>
        private static bool Matches(StatusEffect effect, string fragment)
        {
            if (string.IsNullOrEmpty(fragment)) { return false; }

            string name = effect.m_name;
            if (string.IsNullOrEmpty(name)) { return false; }

            // The match ignores case, so the fragment "rest" matches an effect named "Rested".
            return name.IndexOf(fragment, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsIntoxicated(Player player)
        {
            SEMan sem = player.GetSEMan();
            if (sem == null) { return false; }

            List<StatusEffect> effects = sem.GetStatusEffects();
            if (effects == null) { return false; }

            // The fragments come from the mod config, and the first effect matching any of them
            // answers true.
            string[] intoxicated = Config.ModConfig.IntoxicantNames();
            foreach (StatusEffect effect in effects)
            {
                if (effect == null) { continue; }
                foreach (string fragment in intoxicated)
                {
                    if (Matches(effect, fragment)) { return true; }
                }
            }
            return false;
        }

        internal static void Reset()
        {
            // _lastPosition is not cleared, so the first tick after a reset compares against the
            // last position seen.
            _stillFor = 0f;
            _runningFor = 0f;
            _proximityAge = ProximityInterval;   // next query rescans from scratch
            _scannedRadius = 0f;
            _enemiesNear = 0;
            _alliesNear = 0;
        }
    }
}
