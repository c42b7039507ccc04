/*
 * Keeps a session-wide refusal flag that world-changing patches consult, and runs the startup
 * comparison that decides whether to set it. After ZNetScene.Awake, SafetyPatch hands
 * WorldSafety.Verify three lookups: whether the scene holds a prefab, the stable hash of a name,
 * and whether PrefabForge built that name. Verify compares every PrefabRegistry entry against
 * these lookups and calls SafeMode.Trip once for each disagreement. Trip collects the reasons and
 * turns Active on, and it stays on until ResetForTests. Patches that touch the world call Allow
 * before acting and skip the work when it returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Seldenor.Content;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Safety
{
    /// <summary>
    /// The kill switch, and what it must let through.
    ///
    /// <para>
    /// <b>Safe mode does not turn the mod off.</b> It stops the mod from doing
    /// anything to the world: nothing is built, converted, migrated or
    /// destroyed, and no custom item or station is touched. What keeps working
    /// is everything that only changes <i>you</i> - the perk and skill system
    /// and its bonuses.
    /// </para>
    /// </summary>
    internal static class SafeMode
    {
        /// <summary>
        /// Whether this session has refused itself. Read by every patch that
        /// changes the world, which check it and do nothing of it.
        /// </summary>
        internal static bool Active { get; private set; }

        /// <summary>
        /// Refuse to modify the world for the rest of this session.
        /// Idempotent: the reasons accumulate, but the log warns once.
        /// </summary>
        internal static void Trip(string reason)
        {
            // Null, empty and repeated reasons are not stored, so Why lists each distinct reason
            // once, in the order first seen. This runs before the Active check, so reasons from
            // later trips are still recorded.
            if (!string.IsNullOrEmpty(reason) && !Reasons.Contains(reason))
            {
                Reasons.Add(reason);
            }

            // Nothing here sets Active back to false, so the banner below is written only on the
            // first trip of a session.
            if (Active)
            {
                return;
            }

            // From here on, every Allow call returns false for the rest of the session.
            Active = true;
            Log.Error("=================================================================");
            Log.Error(" Seldenor has entered SAFE MODE.");
            Log.Error(" Perks and skills still work. Nothing will be built, converted,");
            Log.Error(" migrated or removed, and no custom item or station will be");
            Log.Error(" touched, until this is fixed.");
            Log.Error("=================================================================");
        }

        /// <summary>Reasons recorded this session, first trip first.</summary>
        internal static IReadOnlyList<string> Why => Reasons;

        /// <summary>
        /// Guard for patches that touch the world. Returns false - and logs -
        /// when safe mode is on, so the caller can simply not do the thing.
        /// </summary>
        internal static bool Allow(string operation)
        {
            // When inactive, Allow grants permission and writes nothing to the log.
            if (!Active)
            {
                return true;
            }

            // The operation text follows the words "refusing to", so callers pass a verb phrase.
            Log.Warn($"Safe mode: refusing to {operation}.");
            return false;
        }

        /// <summary>
        /// Trip never clears Active, so this is the only way the flag returns to false. It also
        /// empties the recorded reasons.
        /// </summary>
        internal static void ResetForTests()
        {
            Active = false;
            Reasons.Clear();
        }

        /// <summary>
        /// Backs Why. It is shared by every Trip call in the process and is emptied only by
        /// ResetForTests.
        /// </summary>
        private static readonly List<string> Reasons = new List<string>();
    }

    /// <summary>
    /// Runs after the scene's own <c>Awake</c>, once every prefab the game knows
    /// about has been loaded.
    /// </summary>
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class SafetyPatch
    {
        /// <summary>
        /// A postfix, so it runs after ZNetScene.Awake has filled the prefab list that GetPrefab
        /// searches.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(ZNetScene __instance)
        {
            try
            {
                // The first lookup treats a missing scene as every prefab being unregistered. The
                // second uses the game's stable string hash, so stored values are compared against
                // the same function the game uses. The third limits the registration check to
                // names PrefabForge reports having built.
                WorldSafety.Verify(
                    name => __instance != null && __instance.GetPrefab(name) != null,
                    name => name.GetStableHashCode(),
                    name => PrefabForge.Has(name));
            }
            catch (System.Exception exc)
            {
                // Any exception counts as a failed check. The mod refuses world changes rather
                // than assume the registry is fine, and the exception message becomes one of the
                // recorded reasons.
                SafeMode.Trip($"the world safety check threw: {exc.Message}");
                Seldenor.Util.Log.Error("World safety check failed to complete: " + exc);
            }
        }
    }

    /// <summary>
    /// Verifies <see cref="PrefabRegistry"/> against the running game and trips
    /// safe mode about anything that does not agree.
    /// </summary>
    internal static class WorldSafety
    {
        /// <summary>
        /// Set on the first call, so Verify does its work at most once per session unless
        /// ResetForTests clears it.
        /// </summary>
        private static bool _ran;

        /// <summary>
        /// Run every check once per session, against <paramref name="isRegistered"/>.
        /// Hashes come from <paramref name="hashOf"/> rather than the string
        /// extension directly so the offline test can hand the same function to
        /// both sides.
        /// </summary>
        internal static void Verify(Func<string, bool> isRegistered, Func<string, int> hashOf,
            Func<string, bool> wasForged = null)
        {
            // Second and later calls return at once, even when the first call tripped safe mode,
            // so the Absent list from the first run stands.
            if (_ran)
            {
                return;
            }
            _ran = true;

            // Starts this run's collection of unregistered names empty.
            Absent.Clear();

            // Without both lookups nothing can be verified, so the check trips safe mode instead
            // of passing every entry.
            if (isRegistered == null || hashOf == null)
            {
                SafeMode.Trip("world safety check could not run");
                return;
            }

            foreach (var entry in PrefabRegistry.Sealed)
            {
                // The hash is recomputed from the name with the supplied function. A renamed key,
                // or a hash function that differs from the one the table was built with, therefore
                // shows up as a mismatch.
                int actual = hashOf(entry.Key);
                // Each mismatch trips on its own, so every wrong entry gets its own reason, not
                // just the first one.
                if (actual != entry.Value)
                {
                    SafeMode.Trip(
                        $"prefab '{entry.Key}' hashes to {actual} but {entry.Value} " +
                        "was recorded - either the name changed (worlds holding the " +
                        "old one are now orphaned) or the offline hash function does " +
                        "not match the game's");
                }
                else if (PrefabRegistry.IsPoison(actual))
                {
                    // Checked only when the hash matched, so a name that both mismatched and is
                    // poisoned reports only the mismatch.
                    SafeMode.Trip(
                        $"prefab '{entry.Key}' hashes to {actual}, which Valheim " +
                        "deletes on sight - it must be renamed before it ever " +
                        "reaches a world");
                }
                else if (wasForged == null || wasForged(entry.Key))
                {
                    // Only prefabs this mod builds itself are expected to be
                    // registered by now.
                    if (!isRegistered(entry.Key))
                    {
                        // Missing names are collected instead of tripped one by one, so they end
                        // up in a single reason after the loop.
                        Absent.Add(entry.Key);
                    }
                }
            }

            // For example, two forged names missing from the scene give the reason "2 prefab(s)
            // failed to register: a, b".
            if (Absent.Count > 0)
            {
                SafeMode.Trip(
                    $"{Absent.Count} prefab(s) failed to register: " +
                    string.Join(", ", Absent));
                Log.Error("Anything already built from these is dormant, not lost - Valheim keeps " +
                          "ZDOs with unknown prefabs and reloads them when the prefab comes back. " +
                          "Do not remove the mod to 'clean up'.");
            }

            // The success line is written only when no check in this run, and no earlier Trip in
            // the session, has turned safe mode on.
            if (!SafeMode.Active)
            {
                Log.Info($"World safety: {PrefabRegistry.Sealed.Count} prefab(s) verified, hashes stable.");
            }
        }

        /// <summary>
        /// Names from the last run that were expected in the scene but not found. It is internal so
        /// other code and tests can read it.
        /// </summary>
        internal static readonly List<string> Absent = new List<string>();

        internal static void ResetForTests()
        {
            _ran = false;
            Absent.Clear();
        }
    }
}
