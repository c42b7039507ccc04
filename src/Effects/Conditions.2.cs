/*
 * Decides whether a skill effect's conditions hold for the local player and, for the crowd
 * conditions, how strongly they scale. Tick ages the standing-still and running clocks and the
 * proximity scan's age; the checks only read those clocks, so they are as fresh as the last Tick.
 * Holds tests the spec's first condition and then its second, each through One, while Multiplier
 * turns an enemy or ally count into a scale factor. All proximity queries share one cached scan,
 * redone when older than the interval or when a different radius is asked for. Reset rewinds all
 * of this state.
 */
using System.Collections.Generic;
using Seldenor.Combat;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Progression;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Effects
{
    /// <summary>
    /// Whether a skill effect is active right now, and - for the proximity
    /// conditions - how strong it is.
    ///
    /// Movement clocks are aged in Tick; the proximity counts are rescanned
    /// when stale.
    /// </summary>
    internal static class Conditions
    {
        // How close the player has to stand for a crowd to count, unless the
        // effect gives its own radius.
        private const float DefaultRadius = 12f;

        /// <summary>
        /// Seconds the player has moved less than 0.02 units between Ticks; any larger step zeroes
        /// it.
        /// </summary>
        private static float _stillFor;
        /// <summary>
        /// Seconds of unbroken running; zero on any Tick where the player is not running.
        /// </summary>
        private static float _runningFor;
        /// <summary>
        /// Position at the previous Tick, used only to measure how far the player moved since then.
        /// </summary>
        private static Vector3 _lastPosition;
        /// <summary>
        /// Seconds since the last proximity scan, compared with ProximityInterval in ScanIfStale.
        /// </summary>
        private static float _proximityAge;
        /// <summary>
        /// Counts from the last scan. They are only valid for _scannedRadius and are shared by
        /// every spec that asks.
        /// </summary>
        private static int _enemiesNear;
        private static int _alliesNear;
        /// <summary>
        /// Radius of the last scan; a query with any other radius forces an immediate rescan.
        /// </summary>
        private static float _scannedRadius;

        /// <summary>
        /// How often the proximity scan runs.
        /// </summary>
        private const float ProximityInterval = 0.5f;

        internal static void Tick(Player player, float dt)
        {
            if (player == null)
            {
                return;
            }

            Vector3 here = player.transform.position;
            // 0.0004 is 0.02 squared, so a move of under 0.02 units since the last Tick counts as
            // standing still. Comparing squared lengths avoids a square root.
            if ((here - _lastPosition).sqrMagnitude < 0.0004f)
            {
                _stillFor += dt;
            }
            else
            {
                _stillFor = 0f;
            }

            _lastPosition = here;

            bool running = player.IsRunning();
            // For example, with a dt of 0.1 and three running Ticks in a row, this reads 0.3; one
            // Tick not running sets it back to 0.
            _runningFor = running ? _runningFor + dt : 0f;

            // Only the age advances here. The rescan itself happens lazily in ScanIfStale when a
            // condition asks for a count.
            _proximityAge += dt;
        }

        /// <summary>
        /// A condition's own scaling, for the kinds that have one. 1 is the
        /// default, so everything that does not scale costs exactly one switch
        /// and returns here.
        /// </summary>
        internal static float Multiplier(EffectSpec spec, Player player)
        {
            // Specs that do not scale, and a missing player, get the neutral factor 1.
            if (!spec.ConditionScales || player == null)
            {
                return 1f;
            }

            float count;
            switch (spec.Condition)
            {
                case ConditionKind.EnemiesNearby:
                    count = NearbyEnemies(player, spec);
                    break;
                case ConditionKind.AlliesNearby:
                    count = NearbyAllies(player, spec);
                    break;
                default:
                    return 1f;
            }

            // A ConditionMax above zero caps the count, so 5 enemies with a max of 3 give 3. A max
            // of 0 leaves it uncapped at 5, and nobody near gives a factor of 0.
            return spec.ConditionMax > 0f ? Mathf.Min(count, spec.ConditionMax) : count;
        }

        /// <summary>
        /// Whether the effect's whole condition holds. Both conditions are
        /// evaluated and both must pass.
        /// </summary>
        internal static bool Holds(EffectSpec spec, Player player)
        {
            // If the first condition fails, the second is never looked at.
            if (!One(spec.Condition, spec.ConditionValue, spec, player))
            {
                return false;
            }

            // A second condition of Always adds no requirement.
            return spec.Condition2 == ConditionKind.Always
                   || One(spec.Condition2, spec.Condition2Value, spec, player);
        }

        private static bool One(ConditionKind kind, float value, EffectSpec spec, Player player)
        {
            // Always is tested before the null-player check, so it holds even with no player.
            if (kind == ConditionKind.Always)
            {
                return true;
            }

            if (player == null)
            {
                // Every other condition needs a player to look at.
                return false;
            }

            switch (kind)
            {
                case ConditionKind.Unarmored:
                    return Equipment.IsUnarmored(player);
                case ConditionKind.Armored:
                    return !Equipment.IsUnarmored(player);
                case ConditionKind.FullArmorSet:
                    return Equipment.IsFullMatchedSet(player);
                case ConditionKind.EmptyHanded:
                    return Equipment.IsEmptyHanded(player);
                case ConditionKind.ShieldEquipped:
                    return Equipment.HasShield(player);
                case ConditionKind.NoShield:
                    return !Equipment.HasShield(player);
                case ConditionKind.TorchEquipped:
                    return Equipment.HasTorch(player);
                case ConditionKind.TwoHanded:
                    return Equipment.IsTwoHanded(player);
                case ConditionKind.OneHanded:
                    return Equipment.IsOneHanded(player);
                case ConditionKind.DualWielding:
                    return Offhand.IsDualWielding(player);
                case ConditionKind.OffhandFull:
                    // Any offhand state other than None counts as full.
                    return Offhand.KindOf(player) != Offhand.State.None;
                case ConditionKind.TrinketEquipped:
                    return Equipment.HasTrinket(player);
                case ConditionKind.HealthBelow:
                    // Health conditions compare a 0-100 percentage with value: HealthBelow 30
                    // holds at 29% but not at exactly 30%.
                    return HealthPercent(player) < value;
                case ConditionKind.HealthAbove:
                    return HealthPercent(player) > value;
                case ConditionKind.FullHealth:
                    // At least 99.5% is needed, so a player within half a percent of maximum still
                    // counts as full.
                    return HealthPercent(player) >= 99.5f;
                case ConditionKind.StaminaBelow:
                    // Stamina and eitr come as 0-1 fractions, so they are scaled by 100 to compare
                    // with the 0-100 value.
                    return player.GetStaminaPercentage() * 100f < value;
                case ConditionKind.StaminaAbove:
                    return player.GetStaminaPercentage() * 100f > value;
                case ConditionKind.EitrBelow:
                    return player.GetEitrPercentage() * 100f < value;
                case ConditionKind.EitrAbove:
                    return player.GetEitrPercentage() * 100f > value;
                case ConditionKind.StandingStill:
                    // Value is the seconds spent still. Anything below 0.1, including zero, is
                    // raised to 0.1, so at least a brief pause is needed.
                    return _stillFor >= Mathf.Max(0.1f, value);
                case ConditionKind.Running:
                    return _runningFor >= Mathf.Max(0f, value);
                case ConditionKind.Crouching:
                    return player.IsCrouching();
                case ConditionKind.Swimming:
                    return player.IsSwimming();
                case ConditionKind.Airborne:
                    return !player.IsOnGround();
                case ConditionKind.Blocking:
                    return player.IsBlocking();
                case ConditionKind.Sheltered:
                    return player.InShelter();
                case ConditionKind.Wet:
                    return HasVanilla(player, SEMan.s_statusEffectWet);
                case ConditionKind.Cold:
                    // Either the cold or the freezing effect satisfies Cold.
                    return HasVanilla(player, SEMan.s_statusEffectCold)
                           || HasVanilla(player, SEMan.s_statusEffectFreezing);
                case ConditionKind.Rested:
                    return HasVanilla(player, SEMan.s_statusEffectRested);
                case ConditionKind.Burning:
                    return HasVanilla(player, SEMan.s_statusEffectBurning);
                case ConditionKind.Encumbered:
                    return HasVanilla(player, SEMan.s_statusEffectEncumbered);
                case ConditionKind.Night:
                    return EnvMan.IsNight();
                case ConditionKind.Day:
                    return EnvMan.IsDay();
                case ConditionKind.HasStatusEffect:
                    // Substring match on the spec's ConditionText, ignoring case; an empty text
                    // never holds.
                    return HasNamed(player, spec.ConditionText);
                case ConditionKind.Intoxicated:
                    return IsIntoxicated(player);
                case ConditionKind.EnemiesNearby:
                    // A scaling crowd condition always passes here, and its strength comes from
                    // Multiplier instead, which can be 0. A non-scaling one needs the count to
                    // reach Threshold(value).
                    return spec.ConditionScales || NearbyEnemies(player, spec) >= Threshold(value);
                case ConditionKind.AlliesNearby:
                    return spec.ConditionScales || NearbyAllies(player, spec) >= Threshold(value);
                case ConditionKind.Alone:
                    // Only allies are counted, so enemies in range do not break Alone.
                    return NearbyAllies(player, spec) == 0;
                case ConditionKind.RecentlyKilled:
                    return Within(TriggerKind.Kill, value);
                case ConditionKind.RecentlyDamaged:
                    return Within(TriggerKind.TookDamage, value);
                case ConditionKind.RecentlyParried:
                    return Within(TriggerKind.Parried, value);
                case ConditionKind.RecentlyBlocked:
                    return Within(TriggerKind.Blocked, value);
                case ConditionKind.RecentlyDodged:
                    return Within(TriggerKind.Dodged, value);
                case ConditionKind.RecentlyBuilt:
                    return Within(TriggerKind.Built, value);
                case ConditionKind.RecentlyCrafted:
                    return Within(TriggerKind.Crafted, value);
                case ConditionKind.RecentlyBrewed:
                    return Within(TriggerKind.Brewed, value);
                case ConditionKind.PowerActive:
                    return GuardianPowers.IsActive(player);
                case ConditionKind.PowerReady:
                    // Ready means no power is running and the cooldown has reached zero.
                    return !GuardianPowers.IsActive(player) && player.m_guardianPowerCooldown <= 0f;
                default:
                    // Unreachable for any kind the perk loader is willing to parse.
                    return true;
            }
        }

        private static bool Within(TriggerKind kind, float seconds)
        {
            // A window of zero or less becomes 5 seconds, so RecentlyKilled with value 0 means a
            // kill within the last 5 seconds.
            return TriggerBus.Within(kind, seconds > 0f ? seconds : 5f);
        }

        private static int Threshold(float value)
        {
            // Rounds to the nearest whole count, so 2.6 needs 3 characters. Zero or negative means
            // at least one.
            return value > 0f ? Mathf.RoundToInt(value) : 1;
        }

        private static float HealthPercent(Player player)
        {
            float max = player.GetMaxHealth();
            // A maximum of zero or less reads as 100%, which avoids dividing by zero.
            return max > 0f ? player.GetHealth() / max * 100f : 100f;
        }

        private static bool HasVanilla(Player player, int nameHash)
        {
            SEMan se = player.GetSEMan();
            // A player without an SEMan has no effects, so the check is false.
            return se != null && se.HaveStatusEffect(nameHash);
        }

        /// <summary>
        /// Whether the player carries a status effect whose name contains
        /// <paramref name="name"/>, ignoring case.
        /// </summary>
        private static bool HasNamed(Player player, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            SEMan se = player.GetSEMan();
            List<StatusEffect> effects = se?.GetStatusEffects();
            if (effects == null)
            {
                return false;
            }

            foreach (StatusEffect effect in effects)
            {
                if (effect != null && Matches(effect, name))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsIntoxicated(Player player)
        {
            SEMan se = player.GetSEMan();
            List<StatusEffect> effects = se?.GetStatusEffects();
            if (effects == null)
            {
                return false;
            }

            // Every configured fragment is tried against every active effect, and the first match
            // returns true.
            string[] names = ModConfig.IntoxicantNames();
            foreach (StatusEffect effect in effects)
            {
                if (effect == null)
                {
                    continue;
                }

                foreach (string name in names)
                {
                    if (Matches(effect, name))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool Matches(StatusEffect effect, string fragment)
        {
            if (string.IsNullOrEmpty(fragment))
            {
                return false;
            }

            string name = effect.m_name;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Contains, not equals.
            return name.IndexOf(fragment, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// One pass over the characters, recounted when stale rather than every
        /// frame, or at once if another radius is asked for than the one scanned.
        /// </summary>
        private static void ScanIfStale(Player player, float radius)
        {
            // The cached counts are reused only while they are younger than the interval and were
            // taken at the same radius.
            if (_proximityAge < ProximityInterval && radius == _scannedRadius)
            {
                return;
            }

            // Zeroing the age starts the next interval from this scan.
            _proximityAge = 0f;
            _scannedRadius = radius;
            _enemiesNear = 0;
            _alliesNear = 0;

            Scratch.Clear();
            // The game fills Scratch with every character within radius of the player's position.
            Character.GetCharactersInRange(player.transform.position, radius, Scratch);
            foreach (Character other in Scratch)
            {
                // Dead characters and the player themself are never counted.
                if (other == null || other.IsDead() || other == player)
                {
                    continue;
                }

                // Other players and tamed creatures count as allies.
                if (other.IsPlayer() || other.IsTamed())
                {
                    _alliesNear++;
                }
                else
                {
                    _enemiesNear++;
                }
            }

            // Cleared again so the shared list holds no characters between scans.
            Scratch.Clear();
        }

        private static float RadiusOf(EffectSpec spec)
        {
            // A ConditionRadius of zero or less falls back to DefaultRadius.
            return spec.ConditionRadius > 0f ? spec.ConditionRadius : DefaultRadius;
        }

        private static int NearbyEnemies(Player player, EffectSpec spec)
        {
            // Enemies and allies come from the same pass, so asking for both at the same radius
            // within one interval scans once.
            ScanIfStale(player, RadiusOf(spec));
            return _enemiesNear;
        }

        private static int NearbyAllies(Player player, EffectSpec spec)
        {
            ScanIfStale(player, RadiusOf(spec));
            return _alliesNear;
        }

        /// <summary>Clears every clock and count, so a world never starts half-timed.</summary>
        internal static void Reset()
        {
            // Clocks restart from zero, so stillness or running from a previous world cannot
            // satisfy a condition.
            _stillFor = 0f;
            _runningFor = 0f;
            // Setting the age to the full interval makes the next proximity query rescan at once
            // instead of reusing old counts.
            _proximityAge = ProximityInterval;
            _scannedRadius = 0f;
            _enemiesNear = 0;
            _alliesNear = 0;
        }

        /// <summary>
        /// One list reused by every scan, so GetCharactersInRange gets no fresh list each time.
        /// </summary>
        private static readonly List<Character> Scratch = new List<Character>();
    }
}
