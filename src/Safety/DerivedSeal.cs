/*
 * Keeps a file of every derived prefab name this install has made, each with a hash, so that names
 * lost between sessions are reported. Load must run first and reads the "name hash" lines into
 * Known. Record adds new names while forging runs and flags the file as needing a rewrite. Settle
 * runs once forging is done: it fills Missing with known names absent from this session, logs a
 * warning, and writes the file if anything new was recorded. All state is static and shared across
 * the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Seldenor.Util;

namespace Seldenor.Safety
{
    /// <summary>
    /// The persistent half of the prefab seal.
    ///
    /// Remembers, in a file beside the config, every derived prefab name this
    /// install has generated together with its hash. A name that was made in an
    /// earlier session but is not made in this one is reported by name, so a
    /// silent loss becomes a named one.
    /// </summary>
    internal static class DerivedSeal
    {
        private const string FileName = "brasarex.seldenor.prefabs.txt";

        private static string _path;
        private static bool _loaded;
        private static bool _dirty;

        /// <summary>
        /// Names that appeared in an earlier session and were not forged this
        /// session. Filled when the seal settles.
        /// </summary>
        internal static readonly List<string> Missing = new List<string>();

        /// <summary>
        /// Maps each name to the hash first recorded for it. This includes both names read from the
        /// file and names recorded in this session.
        /// </summary>
        private static readonly Dictionary<string, int> Known = new Dictionary<string, int>();

        internal static void Load(string configDirectory)
        {
            if (_loaded) return;
            // The flag is set before the read, so a failed read is not retried.
            _loaded = true;

            try
            {
                // A null directory falls back to the current directory.
                _path = Path.Combine(configDirectory ?? ".", FileName);
                if (!File.Exists(_path)) return;

                foreach (string raw in File.ReadAllLines(_path))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line[0] == '#') continue;
                    // The line is split at its last space, so names may contain spaces. "Iron
                    // Sword 12345" gives the name "Iron Sword" and the hash 12345. A line with no
                    // space, or with an unparsable hash, is skipped. A repeated name keeps its
                    // last hash.
                    int space = line.LastIndexOf(' ');
                    if (space <= 0) continue;
                    string name = line.Substring(0, space).Trim();
                    int hash;
                    if (int.TryParse(line.Substring(space + 1).Trim(), out hash)) Known[name] = hash;
                }

                Log.Debug("Derived seal: " + Known.Count + " name(s) remembered.");
            }
            catch (Exception ex)
            {
                Log.Warn("Could not read the derived prefab seal: " + ex.Message);
            }
        }

        /// <summary>True if an earlier session forged this name.</summary>
        internal static bool WasMadeBefore(string name)
        {
            return !string.IsNullOrEmpty(name) && Known.ContainsKey(name);
        }

        /// <summary>
        /// Records a name we are about to forge. False means an earlier session
        /// used a different hash under this name.
        /// </summary>
        internal static bool Record(string name, int hash)
        {
            // An empty name counts as consistent and is never stored.
            if (string.IsNullOrEmpty(name)) return true;

            int previous;
            // A known hash is never replaced. The call only reports whether the new hash matches
            // the stored one.
            if (Known.TryGetValue(name, out previous)) return previous == hash;

            Known[name] = hash;
            _dirty = true;
            return true;
        }

        /// <summary>
        /// Called once forging has finished. Whatever an earlier session made
        /// and this one did not is listed and warned about, then the seal file
        /// is written.
        /// </summary>
        internal static void Settle(ICollection<string> forgedThisSession)
        {
            Missing.Clear();
            // A null collection leaves Missing empty and skips the write.
            if (forgedThisSession == null) return;

            // Names recorded this session are also in Known, so each one is expected to appear in
            // the forged set as well.
            foreach (string name in Known.Keys)
                if (!forgedThisSession.Contains(name)) Missing.Add(name);

            if (Missing.Count > 0)
            {
                Log.Warn(Missing.Count + " prefab(s) this install has made before are not being " +
                    "made now: " + string.Join(", ", Missing.ToArray()));
                Log.Warn("Anything made from them is dormant, not destroyed - Valheim keeps world objects " +
                    "with unknown prefabs. They come back if whatever they were derived from comes back. " +
                    "Items in inventories and chests are the exception and do not survive a save.");
            }

            Write();
        }

        private static void Write()
        {
            // Nothing is written unless Record added a name since the last write, and only if Load
            // set a path.
            if (!_dirty || string.IsNullOrEmpty(_path)) return;

            try
            {
                List<string> lines = new List<string>
                {
                    "# Prefab names this install has generated, and their hashes.",
                    "# Append-only. Written by Seldenor; deleting it only loses the warning."
                };

                List<string> names = new List<string>(Known.Keys);
                // Names are sorted ordinally so the file's order does not depend on dictionary
                // order.
                names.Sort(StringComparer.Ordinal);
                foreach (string name in names) lines.Add(name + " " + Known[name]);

                File.WriteAllLines(_path, lines.ToArray());
                // The dirty flag is cleared only after a successful write, so a failed write is
                // tried again at the next Settle.
                _dirty = false;
            }
            catch (Exception ex)
            {
                Log.Warn("Could not write the derived prefab seal: " + ex.Message);
            }
        }

        /// <summary>
        /// Also clears _loaded and _path, so the next Load reads the file again.
        /// </summary>
        internal static void ResetForTests()
        {
            Known.Clear();
            Missing.Clear();
            _loaded = false;
            _dirty = false;
            _path = null;
        }

        internal static int CountForTests
        {
            get { return Known.Count; }
        }
    }
}
