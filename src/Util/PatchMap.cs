using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;

namespace Seldenor.Util
{
    /// <summary>
    /// Which Harmony owners have patched which methods. The whole map is
    /// written to patchmap.txt in the mod's config folder; the lines returned
    /// are only those matching the filter.
    /// </summary>
    internal static class PatchMap
    {
        internal const string FileName = "patchmap.txt";

        /// <summary>
        /// One line per patched method, "Type.Method - prefix: a, b; postfix: c",
        /// sorted by method, with <paramref name="ownId"/> marked "(this mod)"
        /// and a closing count. <paramref name="filter"/> (null or empty for all)
        /// matches any part of the method name or an owner id, ignoring case.
        /// </summary>
        internal static List<string> Report(string ownId, string filter)
        {
            var all = new List<KeyValuePair<string, string>>();
            int ours = 0;
            int shared = 0;

            foreach (MethodBase method in Harmony.GetAllPatchedMethods())
            {
                HarmonyLib.Patches info = Harmony.GetPatchInfo(method);
                if (info == null) continue;

                string name = (method.DeclaringType != null ? method.DeclaringType.FullName + "." : "") + method.Name;
                var parts = new List<string>();
                Add(parts, "prefix", info.Prefixes, ownId);
                Add(parts, "postfix", info.Postfixes, ownId);
                Add(parts, "transpiler", info.Transpilers, ownId);
                Add(parts, "finalizer", info.Finalizers, ownId);

                bool mine = false;
                bool others = false;
                foreach (string owner in info.Owners)
                {
                    if (owner == ownId) mine = true; else others = true;
                }
                if (mine) ours++;
                if (mine && others) shared++;

                all.Add(new KeyValuePair<string, string>(name, name + " - " + string.Join("; ", parts.ToArray())));
            }
            all.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));

            string summary = all.Count + " patched method(s), " + ours + " patched by this mod, "
                + shared + " of them also patched by others.";

            var full = new List<string>();
            foreach (var entry in all) full.Add(entry.Value);
            full.Add(summary);
            try
            {
                File.WriteAllLines(Path.Combine(Plugin.ConfigDirectory, FileName), full.ToArray());
            }
            catch (Exception e)
            {
                Log.Warn("Could not write " + FileName + ": " + e.Message);
            }

            if (string.IsNullOrEmpty(filter)) return full;

            var lines = new List<string>();
            foreach (var entry in all)
            {
                if (entry.Value.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0) lines.Add(entry.Value);
            }
            lines.Add(lines.Count + " of " + all.Count + " patched method(s) match '" + filter + "'.");
            return lines;
        }

        private static void Add(List<string> parts, string kind, IEnumerable<Patch> patches, string ownId)
        {
            var owners = new List<string>();
            foreach (Patch p in patches)
            {
                owners.Add(p.owner == ownId ? p.owner + " (this mod)" : p.owner);
            }
            if (owners.Count > 0) parts.Add(kind + ": " + string.Join(", ", owners.ToArray()));
        }
    }
}
