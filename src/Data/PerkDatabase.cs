/*
 * Loads the perk database from a JSON file in the config directory into static lookups of trees
 * and nodes that ignore case. Load clears the tables and calls Reconcile to bring the file on disk
 * in step with the copy embedded in the assembly. It then calls ParseInto, which builds trees,
 * nodes and their hit, splash and affliction entries. Parsing ends with reference checks, three
 * subsystem rebuilds, a fresh fingerprint and the registration of declared implementations, in
 * that order. Any exception while reconciling or parsing is caught in Load and leaves Loaded
 * false, and AddTree lets other code add trees to the same tables afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Seldenor.Combat;
using Seldenor.Effects;
using Seldenor.Util;

namespace Seldenor.Data
{
    /// <summary>
    /// The perk database, read from perks.json in the config directory.
    ///
    /// The copy embedded in the assembly is written there when none exists,
    /// and replaces an unedited older copy; an edited copy is left alone.
    /// </summary>
    internal static class PerkDatabase
    {
        /// <summary>The database's file name in the config directory.</summary>
        internal const string FileName = "perks.json";

        /// <summary>The record of what a build last shipped, kept beside perks.json.</summary>
        internal const string ShippedName = "perks.shipped.json";

        /// <summary>The name under which the database is embedded in the assembly.</summary>
        private const string EmbeddedName = "Seldenor.perks.json";

        /// <summary>
        /// Keyed by tree key, ignoring case; Tree, the sector member check and the fork and style
        /// parent lookups all go through this map.
        /// </summary>
        internal static readonly Dictionary<string, PerkTree> Trees =
            new Dictionary<string, PerkTree>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Every node of every tree by id, ignoring case; ParseInto keeps the first node read with
        /// a given id and skips later ones, so ids are unique across the whole database, not just
        /// within one tree.
        /// </summary>
        private static readonly Dictionary<string, PerkNode> AllNodes =
            new Dictionary<string, PerkNode>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Knowledge points are earned once per this many raw experience. From the file's economy block; 5 until it is read.</summary>
        internal static int PointInterval { get; private set; } = 5;

        /// <summary>
        /// Replaced by DatabaseFingerprint.Of only at the end of a parse that got that far, and
        /// read by DatabaseGuard when it arms; a load that throws earlier leaves the previous value
        /// in place.
        /// </summary>
        internal static string Fingerprint { get; private set; } = "0n/0t/00000000";

        /// <summary>
        /// What the database's coverage block declared it had.
        /// </summary>
        internal static int DeclaredNodes { get; private set; }
        /// <summary>
        /// Like DeclaredNodes, these are copied from the file's coverage block without being
        /// checked against what was parsed; Load does not reset them, so a file without the block
        /// keeps the previous load's counts.
        /// </summary>
        internal static int DeclaredEffectMapped { get; private set; }
        internal static int DeclaredHandlerBacked { get; private set; }
        internal static int DeclaredStatic { get; private set; }
        internal static int DeclaredPartial { get; private set; }
        /// <summary>
        /// Taken from the number of entries in the trees object during parsing, not from the
        /// coverage block.
        /// </summary>
        internal static int DeclaredTrees { get; private set; }

        /// <summary>
        /// True only after Reconcile and ParseInto both finish without throwing; each Load sets it
        /// back to false first.
        /// </summary>
        internal static bool Loaded { get; private set; }

        internal static PerkNode Node(string id)
        {
            // A null or unknown id gives null instead of throwing; matching ignores case, unlike
            // PerkTree.Node.
            PerkNode n;
            return id != null && AllNodes.TryGetValue(id, out n) ? n : null;
        }

        internal static PerkTree Tree(string key)
        {
            PerkTree t;
            // Null key or unknown key gives null; matching ignores case.
            return key != null && Trees.TryGetValue(key, out t) ? t : null;
        }

        internal static void Load(string configDir)
        {
            // Clearing happens before the try, so even a failed load drops the previous trees and
            // nodes; ForeignSkills is cleared too because ParseInto declares them again.
            Trees.Clear();
            AllNodes.Clear();
            ForeignSkills.Clear();
            Loaded = false;

            string path = Path.Combine(configDir, FileName);
            try
            {
                Reconcile(configDir, path);
                // If Reconcile found neither an embedded copy nor a file, ReadAllText throws here
                // and the failure is reported by the catch below.
                ParseInto(File.ReadAllText(path));
                Loaded = true;
                Log.Info(string.Format("Perk database loaded: {0} trees, {1} nodes, ",
                    Trees.Count, AllNodes.Count)
                    + string.Format("interval {0}.", PointInterval));
            }
            catch (Exception e)
            {
                Log.Error("Failed to load perk database from " + path + ": " + e.Message);
                Log.Error("Perks are disabled for this session. Points are still tracked, "
                    + "so nothing is lost - fix the file and restart.");
            }
        }

        /// <summary>
        /// Keeps the copy on disk in step with this build, without ever writing
        /// over someone's edit.
        ///
        ///   - missing                      -> write this build's copy
        ///   - the record of what was shipped matches this build
        ///                                  -> nothing to do
        ///   - identical to what the last build shipped
        ///                                  -> replace it with this build's copy
        ///   - differs                      -> somebody edited it; leave it alone,
        ///                                     and write the new one beside it as
        ///                                     perks.shipped.json
        /// </summary>
        private static void Reconcile(string configDir, string path)
        {
            // With no embedded resource, the file on disk is used exactly as it is; nothing is
            // written and the shipped record is never read.
            string embedded = ReadEmbedded();
            if (embedded == null)
            {
                if (!File.Exists(path))
                {
                    Log.Error("No perks.json on disk and no embedded copy in the assembly. No trees will be available.");
                }
                return;
            }

            // Makes sure the directory exists before the writes below; an existing directory is
            // left as it is.
            Directory.CreateDirectory(configDir);
            string shipped = Path.Combine(configDir, ShippedName);

            // First run: both perks.json and the shipped record get this build's text, so a later
            // build can tell that the file was never edited.
            if (!File.Exists(path))
            {
                File.WriteAllText(path, embedded);
                File.WriteAllText(shipped, embedded);
                Log.Info("Wrote the default perk database to " + path);
                return;
            }

            // Null when there is no shipped record; then the unedited check below cannot pass and
            // an existing perks.json is treated as edited.
            string previous = File.Exists(shipped) ? File.ReadAllText(shipped) : null;
            // The last recorded shipment is this build's text, so perks.json stays as it is
            // whether or not it was edited; the comparison is on exact text, so even changed line
            // endings count as a difference.
            if (previous == embedded)
            {
                return;
            }

            string onDisk = File.ReadAllText(path);
            // Unedited means equal as text to what the last build shipped; only then is perks.json
            // overwritten, and the record is updated along with it.
            if (previous != null && onDisk == previous)
            {
                File.WriteAllText(path, embedded);
                File.WriteAllText(shipped, embedded);
                Log.Info("This build ships a newer perk database and yours was unmodified, "
                    + "so it has been updated. Your old copy was identical to the one the last build shipped, so nothing of yours was lost.");
                return;
            }

            // Leave the file alone, but still write the new one next to it to
            // compare against.
            File.WriteAllText(shipped, embedded);
            Log.Warn("This build ships a newer perk database, and yours differs "
                + "from the one on record - so yours has been left exactly as it is. If you did not mean to keep it, delete perks.json and restart; "
                + "the new one is also sitting beside it as " + ShippedName + " if you want to compare. In a group, everyone needs the same file: "
                + "nsg.fingerprint says whether yours matches the server's.");
        }

        private static string ReadEmbedded()
        {
            // The whole resource is read as text, and null is returned when the assembly has no
            // resource of that name; StreamReader decodes it as UTF-8 unless a byte order mark
            // says otherwise.
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(EmbeddedName))
            {
                if (s == null)
                {
                    return null;
                }
                using (var reader = new StreamReader(s))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static void ParseInto(string text)
        {
            // Throws FormatException when the root has no trees object; the exception reaches
            // Load's catch.
            object root = Json.Parse(text);

            // Economy and coverage.
            object economy = Json.Get(root, "economy");
            if (economy != null)
            {
                // Clamped to at least 1, so a pointInterval of 0 or -3 becomes 1; without an
                // economy block the value from the previous load, or the starting 5, is kept.
                PointInterval = Math.Max(1, Json.Int(economy, "pointInterval", 5));
                object cov = Json.Get(economy, "coverage");
                if (cov != null)
                {
                    DeclaredNodes = Json.Int(cov, "nodes", 0);
                    DeclaredEffectMapped = Json.Int(cov, "effectMapped", 0);
                    DeclaredHandlerBacked = Json.Int(cov, "handlerBacked", 0);
                    DeclaredStatic = Json.Int(cov, "staticallyImplemented", 0);
                    DeclaredPartial = Json.Int(cov, "staticallyPartial", 0);
                }
            }

            // A missing sectors block becomes an empty map, so the sector member fallback below
            // needs no null check.
            var sectors = Json.Obj(Json.Get(root, "sectors")) ?? new Dictionary<string, object>();
            var treesObj = Json.Obj(Json.Get(root, "trees"));
            if (treesObj == null)
            {
                throw new FormatException("perks.json has no 'trees' object");
            }
            DeclaredTrees = treesObj.Count;

            // A fork or style finds its parent inside this loop only if that parent was stored
            // earlier; the pass after the loop covers parents that come later.
            foreach (var kv in treesObj)
            {
                string key = kv.Key;
                object raw = kv.Value;

                var tree = new PerkTree
                {
                    Key = key,
                    Name = Json.Str(raw, "name", key),
                    Blurb = Json.Str(raw, "blurb", ""),
                    Kind = KindOf(Json.Str(raw, "kind", "skill")),
                    AlwaysShown = Json.Bool(raw, "alwaysShown", false)
                };

                object skillId = Json.Get(raw, "vanillaSkillId");
                // Only a number is accepted, and it is truncated to int, so 3.9 gives 3; a tree
                // without one keeps the enum's default value.
                if (skillId is double)
                {
                    tree.SkillType = (Skills.SkillType)(int)(double)skillId;
                }

                if (tree.Kind == TreeKind.Sector)
                {
                    // A sector's own members list is used first; only when it is empty does the
                    // entry with the same key in the sectors block supply the list.
                    tree.Members = Json.StrList(raw, "members");
                    if (tree.Members.Count == 0)
                    {
                        // Members may also live in the file's sectors block.
                        object sector;
                        if (sectors.TryGetValue(key, out sector))
                        {
                            tree.Members = Json.StrList(sector, "members");
                        }
                    }
                }

                tree.RevealWith = Json.StrList(raw, "revealWith");

                string foreignSkill = Json.Str(raw, "foreignSkill", "");
                // A foreign skill overrides any vanillaSkillId: the name is declared under this
                // tree's key, and the skill type is then taken from ForeignSkills.
                if (!string.IsNullOrEmpty(foreignSkill))
                {
                    ForeignSkills.Declare(key, foreignSkill);
                    tree.ForeignSkill = foreignSkill;
                    tree.SkillType = ForeignSkills.TypeOf(foreignSkill);
                }

                // Fork and style parents replace the skill type again, after vanillaSkillId and
                // foreignSkill have been applied.
                if (tree.Kind == TreeKind.Fork)
                {
                    tree.ForkFor = Json.Str(raw, "forkFor", "");

                    // A fork follows its parent's skill.
                    PerkTree parent = Tree(tree.ForkFor);
                    if (parent != null)
                    {
                        tree.SkillType = parent.SkillType;
                    }
                }

                if (tree.Kind == TreeKind.Style)
                {
                    tree.StyleFor = Json.Str(raw, "styleFor", "");

                    // A style follows its parent's skill too.
                    PerkTree parent = Tree(tree.StyleFor);
                    if (parent != null)
                    {
                        tree.SkillType = parent.SkillType;
                    }
                }

                var nodes = Json.Arr(Json.Get(raw, "nodes"));
                // The nodes array is optional; a tree without one is still stored, with an empty
                // node list.
                if (nodes != null)
                {
                    foreach (var rawNode in nodes)
                    {
                        // MaxRank is clamped to at least 1, so 0 or a missing value gives 1;
                        // RequiresLevel is not clamped.
                        var n = new PerkNode
                        {
                            Id = Json.Str(rawNode, "id", ""),
                            Name = Json.Str(rawNode, "name", ""),
                            ImplementedBy = Json.Str(rawNode, "implementedBy", ""),
                            ImplementedNote = Json.Str(rawNode, "implementedNote", ""),
                            X = Json.Num(rawNode, "x", 0f),
                            Y = Json.Num(rawNode, "y", 0f),
                            MaxRank = Math.Max(1, Json.Int(rawNode, "maxRank", 1)),
                            RequiresLevel = Json.Int(rawNode, "requiresLevel", 0),
                            Requires = Json.StrList(rawNode, "requires"),
                            Capstone = Json.Bool(rawNode, "capstone", false),
                            ExclusiveGroup = Json.Str(rawNode, "exclusiveGroup", ""),
                            Flavour = Json.Str(rawNode, "flavour", ""),
                            Ranks = Json.StrList(rawNode, "ranks"),
                            TreeKey = key
                        };
                        // A skipped node is never added to the tree or to AllNodes, and its effect
                        // entries are not read.
                        if (string.IsNullOrEmpty(n.Id))
                        {
                            Log.Warn("Tree '" + key + "' has a node with no id. Skipped.");
                            continue;
                        }
                        // ContainsKey ignores case, so ids such as "Axe_1" and "axe_1" count as
                        // duplicates, and the one read first is kept.
                        if (AllNodes.ContainsKey(n.Id))
                        {
                            Log.Warn("Duplicate perk id '" + n.Id + "' in tree '" + key + "'. Skipped - ids must be unique across the whole database.");
                            continue;
                        }

                        List<object> effects = Json.Arr(Json.Get(rawNode, "effects"));
                        if (effects != null)
                        {
                            foreach (var fx in effects)
                            {
                                // Every effect entry is added without filtering, and each one is
                                // built with the node's clamped MaxRank and its id.
                                n.Effects.Add(EffectSpec.FromJson(fx, n.MaxRank, n.Id));
                            }
                        }

                        List<object> hits = Json.Arr(Json.Get(rawNode, "onHit"));
                        if (hits != null)
                        {
                            foreach (var h in hits)
                            {
                                // An entry that ReadHitModifier rejects comes back null and is
                                // dropped, while the node itself is kept; splashes and afflictions
                                // below follow the same rule.
                                HitModifier m = ReadHitModifier(h, n.Id);
                                if (m != null)
                                {
                                    n.HitModifiers.Add(m);
                                }
                            }
                        }

                        List<object> splashes = Json.Arr(Json.Get(rawNode, "splash"));
                        if (splashes != null)
                        {
                            foreach (var sraw in splashes)
                            {
                                SplashSpec s = ReadSplash(sraw, n.Id);
                                if (s != null)
                                {
                                    n.Splashes.Add(s);
                                }
                            }
                        }

                        List<object> applies = Json.Arr(Json.Get(rawNode, "applies"));
                        if (applies != null)
                        {
                            foreach (var a in applies)
                            {
                                AfflictionSpec spec = ReadAffliction(a, n.Id);
                                if (spec != null)
                                {
                                    n.Afflictions.Add(spec);
                                }
                            }
                        }

                        // A mismatch is only warned about: maxRank 3 with two rank texts logs
                        // "declares 3 ranks but has 2 rank descriptions", and RankText(3) then
                        // returns empty.
                        if (n.Ranks.Count != n.MaxRank)
                        {
                            Log.Warn(string.Format("Perk '{0}' declares {1} ranks but has ",
                                n.Id, n.MaxRank)
                                + string.Format("{0} rank descriptions.", n.Ranks.Count));
                        }

                        tree.Nodes.Add(n);
                        // The node goes into its tree's list and into the global index; later
                        // lookups by id, ignoring case, find it here.
                        AllNodes[n.Id] = n;
                    }
                }

                Trees[key] = tree;
            }

            // A fork or style declared before its parent follows that parent's skill too.
            foreach (PerkTree tree in Trees.Values)
            {
                // For a tree that is neither fork nor style, Tree(null) returns null and the skill
                // type set above stays.
                PerkTree parent = Tree(tree.Kind == TreeKind.Fork ? tree.ForkFor : tree.Kind == TreeKind.Style ? tree.StyleFor : null);
                if (parent != null) tree.SkillType = parent.SkillType;
            }

            // Validation runs only once all trees exist, because sector members may name trees
            // that appear later; the rebuilds, the fingerprint and the claims come after the
            // pruning.
            ValidateReferences();
            HitModifierDriver.Rebuild();
            Splash.Rebuild();
            Afflictions.Rebuild();

            Fingerprint = DatabaseFingerprint.Of(Trees.Values);

            // Runs last, over the finished node index.
            RegisterSubsystemClaims();
        }

        /// <summary>
        /// Marks every node that names the subsystem implementing it with the
        /// handler registry.
        /// </summary>
        private static void RegisterSubsystemClaims()
        {
            // Counts every node with a non-empty ImplementedBy and hands each one to the registry;
            // the debug line appears only when at least one is found.
            int claimed = 0;
            foreach (PerkNode node in AllNodes.Values)
            {
                if (!string.IsNullOrEmpty(node.ImplementedBy))
                {
                    PerkHandlerRegistry.MarkImplemented(node.Id, node.ImplementedBy);
                    claimed++;
                }
            }
            if (claimed > 0)
            {
                Log.Debug(string.Format("{0} perks declare a subsystem implementation.", claimed));
            }
        }

        /// <summary>
        /// Reads one entry of a node's "onHit" array: a condition ("when", with
        /// "percent" or "name"), one value per rank ("values"), an optional
        /// "skill", and the field it changes ("changes", damage by default).
        /// </summary>
        private static HitModifier ReadHitModifier(object raw, string nodeId)
        {
            // A missing "when" means "any"; an unknown condition drops the whole entry, and the
            // values are not read.
            string when = Json.Str(raw, "when", "any");
            HitConditionKind kind;
            if (!HitConditions.TryParse(when, out kind))
            {
                Log.Warn("Perk '" + nodeId + "' declares unknown hit condition '" + when + "'. Ignored.");
                return null;
            }

            List<object> values = Json.Arr(Json.Get(raw, "values"));
            if (values == null || values.Count == 0)
            {
                Log.Warn("Perk '" + nodeId + "' has an onHit entry with no values. Ignored.");
                return null;
            }

            // Both percent and name are read whatever the condition is; a missing one becomes 0 or
            // an empty string.
            var m = new HitModifier
            {
                When = kind,
                NodeId = nodeId,
                ConditionValue = Json.Num(raw, "percent", 0f),
                ConditionText = Json.Str(raw, "name", ""),
                Values = new float[values.Count]
            };
            for (int i = 0; i < values.Count; i++)
            {
                // A non-numeric value becomes 0 instead of dropping the entry, so positions stay
                // matched to ranks: [5, "x", 15] gives 5, 0, 15.
                m.Values[i] = values[i] is double ? (float)(double)values[i] : 0f;
            }

            string skill = Json.Str(raw, "skill", "any");
            Skills.SkillType t;
            // "any", or a name SkillKeys cannot resolve, leaves Skill at its default; an
            // unresolved name produces no warning.
            if (!string.Equals(skill, "any", StringComparison.OrdinalIgnoreCase) && SkillKeys.TryResolve(skill, out t))
            {
                m.Skill = t;
            }

            string field = Json.Str(raw, "changes", "damage");
            HitField f;
            // An unknown field rejects the entry even though everything else in it parsed; a
            // missing field means damage.
            if (!HitConditions.TryParseField(field, out f))
            {
                Log.Warn("Perk '" + nodeId + "' onHit entry changes unknown field '" + field + "'. Ignored.");
                return null;
            }
            m.Field = f;

            return m;
        }

        private static TreeKind KindOf(string s)
        {
            // Matching ignores case; "skill" and any kind not listed both give Skill.
            switch (s.ToLowerInvariant())
            {
                case "sector": return TreeKind.Sector;
                case "new": return TreeKind.New;
                case "stub": return TreeKind.Stub;
                case "style": return TreeKind.Style;
                case "fork": return TreeKind.Fork;
                default: return TreeKind.Skill;
            }
        }

        /// <summary>
        /// Reads one entry of a node's "splash" array: one value and one radius
        /// per rank ("values", "radius"), a condition as for onHit, a "stagger"
        /// percentage, an optional "skill", and "every" (at least 1).
        /// </summary>
        private static SplashSpec ReadSplash(object raw, string nodeId)
        {
            List<object> values = Json.Arr(Json.Get(raw, "values"));
            List<object> radius = Json.Arr(Json.Get(raw, "radius"));
            // Both arrays must be present and non-empty, but their lengths are not compared, so
            // values and radius may have different counts.
            if (values == null || values.Count == 0 || radius == null || radius.Count == 0)
            {
                Log.Warn("Perk '" + nodeId + "' has a splash entry without values or radius. Ignored.");
                return null;
            }

            string when = Json.Str(raw, "when", "any");
            HitConditionKind kind;
            if (!HitConditions.TryParse(when, out kind))
            {
                Log.Warn("Perk '" + nodeId + "' splash declares unknown condition '" + when + "'. Ignored.");
                return null;
            }

            var s = new SplashSpec
            {
                NodeId = nodeId,
                When = kind,
                ConditionValue = Json.Num(raw, "percent", 0f),
                ConditionText = Json.Str(raw, "name", ""),
                StaggerPct = Json.Num(raw, "stagger", 0f),
                Every = (int)Json.Num(raw, "every", 1f),
                Values = new float[values.Count],
                Radius = new float[radius.Count]
            };
            // Every is read as a number and truncated before this floor, so 2.9 gives 2, and 0 or
            // -1 give 1.
            if (s.Every < 1)
            {
                s.Every = 1;
            }
            for (int i = 0; i < values.Count; i++)
            {
                // Non-numeric entries in values or radius become 0, as in onHit.
                s.Values[i] = values[i] is double ? (float)(double)values[i] : 0f;
            }
            for (int i = 0; i < radius.Count; i++)
            {
                s.Radius[i] = radius[i] is double ? (float)(double)radius[i] : 0f;
            }

            string skill = Json.Str(raw, "skill", "any");
            Skills.SkillType t;
            if (!string.Equals(skill, "any", StringComparison.OrdinalIgnoreCase) && SkillKeys.TryResolve(skill, out t))
            {
                s.Skill = t;
            }
            return s;
        }

        /// <summary>
        /// Reads one entry of a node's "applies" array: the effect's name, one
        /// chance per rank ("chance"), a condition as for onHit, an optional
        /// "skill", and "refresh", which defaults to true.
        /// </summary>
        private static AfflictionSpec ReadAffliction(object raw, string nodeId)
        {
            // Checks run in this order, first the effect name, then chance, then the condition;
            // the first failure logs a warning and drops the entry.
            string effect = Json.Str(raw, "effect", "");
            if (string.IsNullOrEmpty(effect))
            {
                Log.Warn("Perk '" + nodeId + "' has an applies entry with no effect name. Ignored.");
                return null;
            }

            List<object> chances = Json.Arr(Json.Get(raw, "chance"));
            if (chances == null || chances.Count == 0)
            {
                Log.Warn("Perk '" + nodeId + "' applies '" + effect + "' with no chance. Ignored.");
                return null;
            }

            string when = Json.Str(raw, "when", "any");
            HitConditionKind kind;
            if (!HitConditions.TryParse(when, out kind))
            {
                Log.Warn("Perk '" + nodeId + "' applies declares unknown condition '" + when + "'. Ignored.");
                return null;
            }

            // refresh defaults to true and is stored as ResetTime; chance entries that are not
            // numbers become 0.
            var spec = new AfflictionSpec
            {
                NodeId = nodeId,
                EffectName = effect,
                When = kind,
                ConditionValue = Json.Num(raw, "percent", 0f),
                ConditionText = Json.Str(raw, "name", ""),
                ResetTime = Json.Bool(raw, "refresh", true),
                Chance = new float[chances.Count]
            };
            for (int i = 0; i < chances.Count; i++)
            {
                spec.Chance[i] = chances[i] is double ? (float)(double)chances[i] : 0f;
            }

            string skill = Json.Str(raw, "skill", "any");
            Skills.SkillType t;
            if (!string.Equals(skill, "any", StringComparison.OrdinalIgnoreCase) && SkillKeys.TryResolve(skill, out t))
            {
                spec.Skill = t;
            }
            return spec;
        }

        /// <summary>
        /// A requirement must name a node in the same tree, looked up through PerkTree.Node, which
        /// matches case exactly; others are removed with a warning. The loops run backwards so
        /// RemoveAt does not shift entries not yet visited.
        /// </summary>
        private static void ValidateReferences()
        {
            foreach (PerkTree tree in Trees.Values)
            {
                foreach (PerkNode node in tree.Nodes)
                {
                    for (int i = node.Requires.Count - 1; i >= 0; i--)
                    {
                        if (tree.Node(node.Requires[i]) == null)
                        {
                            Log.Warn("Perk '" + node.Id + "' requires '" + node.Requires[i]
                                + "', which is not in tree '" + tree.Key + "'. Requirement dropped.");
                            node.Requires.RemoveAt(i);
                        }
                    }
                }

                // Sector members are checked against all tree keys, ignoring case; a sector left
                // with no members is kept, with only a warning.
                if (tree.IsSector)
                {
                    for (int i = tree.Members.Count - 1; i >= 0; i--)
                    {
                        if (!Trees.ContainsKey(tree.Members[i]))
                        {
                            Log.Warn("Sector '" + tree.Key + "' lists member '" + tree.Members[i]
                                + "', which is not a known tree. Member dropped.");
                            tree.Members.RemoveAt(i);
                        }
                    }
                    if (tree.Members.Count == 0)
                    {
                        Log.Warn("Sector '" + tree.Key + "' has no valid members. It will never earn points.");
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any tree stored under the same key, but adds only nodes whose ids are not yet
        /// indexed, so an existing node with that id stays in AllNodes; the fingerprint, rebuilds
        /// and claims are not redone.
        /// </summary>
        internal static void AddTree(PerkTree tree)
        {
            Trees[tree.Key] = tree;
            foreach (PerkNode n in tree.Nodes)
            {
                if (!AllNodes.ContainsKey(n.Id))
                {
                    AllNodes[n.Id] = n;
                }
            }
        }
    }
}
