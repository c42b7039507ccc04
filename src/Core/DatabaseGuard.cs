using System;
using Seldenor.Config;
using Seldenor.Data;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Core
{
    /// <summary>
    /// Keeps a server and its clients looking at the same perk database.
    ///
    /// The loaded database's fingerprint is published through config, and the
    /// server's is compared with it; a mismatch is logged and announced once
    /// per differing fingerprint.
    /// </summary>
    internal static class DatabaseGuard
    {
        /// <summary>The loaded database's fingerprint. Empty until armed.</summary>
        internal static string Mine => _mine;

        /// <summary>Records this process's fingerprint and publishes it through config.</summary>
        internal static void Arm()
        {
            _mine = PerkDatabase.Fingerprint;
            if (ModConfig.DatabaseFingerprint == null)
            {
                return;
            }
            ModConfig.DatabaseFingerprint.Value = _mine;
            Log.Info("Perk database fingerprint " + _mine + ".");
        }

        /// <summary>After a reload: ours is the reloaded database's. A server or a lone player publishes it as at the
        /// start; a client that joined a server keeps the server's value.</summary>
        internal static void Rearm()
        {
            if (ZNet.instance == null || ZNet.instance.IsServer())
            {
                Arm();
                return;
            }
            _mine = PerkDatabase.Fingerprint;
        }

        /// <summary>
        /// Compares the server's database with ours and reports a mismatch once.
        /// </summary>
        internal static void Check()
        {
            string theirs = ModConfig.DatabaseFingerprint?.Value;
            if (string.IsNullOrEmpty(theirs))
            {
                // Nothing to compare against.
                return;
            }
            if (string.IsNullOrEmpty(_mine))
            {
                // No database of our own to compare.
                return;
            }
            if (theirs == _mine)
            {
                return;
            }
            if (theirs == _reported)
            {
                return;
            }
            _reported = theirs;

            Log.Error("Your perk database does not match the server's. The server has "
                + Describe(theirs) + "; you have " + Describe(_mine)
                + ". Your perks will not do what the server's owner thinks they do. "
                + "Copy their config/Seldenor/perks.json over yours and run nsg.reload, "
                + "or ask them for the file.");
            Announce("Seldenor: your perk database differs from the server's. "
                + "See the log - your numbers are not theirs.");
        }

        internal static string Describe(string fingerprint)
        {
            if (string.IsNullOrEmpty(fingerprint))
            {
                return "nothing";
            }
            string[] parts = fingerprint.Split('/');
            if (parts.Length != 3)
            {
                return fingerprint;
            }
            return parts[0].TrimEnd('n') + " nodes across " + parts[1].TrimEnd('t')
                + " trees (" + parts[2] + ")";
        }

        private static void Announce(string message)
        {
            if (MessageHud.instance == null || Player.m_localPlayer == null)
            {
                return;
            }
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, message, 0, null);
        }

        private static string _mine = string.Empty;
        private static string _reported = string.Empty;
    }
}
