/*
 * Defines the in-memory shapes that the perk database builds. A node holds its position, ranks,
 * requirements and parsed effect entries, and a tree owns a list of nodes plus the link to its
 * members or parent tree that its kind calls for. A node's implemented and partial status is
 * worked out anew on each call, from the handler registry and its own entry lists.
 * StubTreeGenerator builds a fixed twelve-slot tree for a skill with no entry in the database,
 * taking positions, ranks and levels from one table, requirements from a second and names from a
 * third, all indexed by slot.
 */
using System;
using System.Collections.Generic;
using Seldenor.Effects;
using Seldenor.Util;

namespace Seldenor.Data
{
    /// <summary>
    /// One perk: its place in the tree, its ranks and what it does.
    /// </summary>
    internal sealed class PerkNode
    {
        internal string Id;
        internal string Name;
        internal float X;
        internal float Y;
        /// <summary>
        /// At least 1 for nodes that are parsed or generated.
        /// </summary>
        internal int MaxRank;
        internal int RequiresLevel;
        internal bool Capstone;
        internal string Flavour;
        internal string TreeKey;
        /// <summary>
        /// Ids of nodes in the same tree; validation removes any that the tree cannot find.
        /// </summary>
        internal List<string> Requires = new List<string>();
        internal string ExclusiveGroup = string.Empty;
        /// <summary>
        /// One text per rank, with index 0 for rank 1; the count can differ from MaxRank.
        /// </summary>
        internal List<string> Ranks = new List<string>();
        internal List<EffectSpec> Effects = new List<EffectSpec>();
        internal List<HitModifier> HitModifiers = new List<HitModifier>();
        internal List<SplashSpec> Splashes = new List<SplashSpec>();
        internal List<AfflictionSpec> Afflictions = new List<AfflictionSpec>();
        internal string ImplementedBy = string.Empty;
        internal string ImplementedNote = string.Empty;

        internal bool IsExclusive
        {
            get { return !string.IsNullOrEmpty(ExclusiveGroup); }
        }

        /// <summary>
        /// Conditions are checked in order, and any one is enough: a registered handler, a named
        /// implementing subsystem, a hit, splash or affliction entry, or a single effect that is
        /// not pending. A node with nothing, or with only pending effects, is not implemented.
        /// </summary>
        internal bool IsImplemented
        {
            get
            {
                if (PerkHandlerRegistry.HasHandler(Id))
                {
                    return true;
                }
                if (!string.IsNullOrEmpty(ImplementedBy))
                {
                    return true;
                }
                if (HitModifiers != null && HitModifiers.Count > 0)
                {
                    return true;
                }
                if (Splashes != null && Splashes.Count > 0)
                {
                    return true;
                }
                if (Afflictions != null && Afflictions.Count > 0)
                {
                    return true;
                }
                foreach (EffectSpec fx in Effects)
                {
                    if (!fx.IsPending)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// One onHit entry plus one pending effect gives implemented and partial; a node whose only
        /// effects are pending is not implemented, so it is not partial either.
        /// </summary>
        internal bool IsPartial
        {
            get
            {
                if (!IsImplemented || Effects == null)
                {
                    return false;
                }
                foreach (EffectSpec fx in Effects)
                {
                    if (fx.IsPending)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the note of the first pending effect that has a non-empty note; the fallback
        /// text is returned as well when no effect is pending at all.
        /// </summary>
        internal string PendingNote
        {
            get
            {
                foreach (EffectSpec fx in Effects)
                {
                    if (fx.IsPending && !string.IsNullOrEmpty(fx.Note))
                    {
                        return fx.Note;
                    }
                }
                return "not yet implemented";
            }
        }

        /// <summary>
        /// Ranks count from 1, so rank 1 reads Ranks[0]; rank 0, a negative rank, or a rank past
        /// the number of texts gives an empty string.
        /// </summary>
        internal string RankText(int rank)
        {
            if (rank < 1 || rank > Ranks.Count)
            {
                return string.Empty;
            }
            return Ranks[rank - 1];
        }
    }

    /// <summary>
    /// One tree of perks.
    /// </summary>
    internal sealed class PerkTree
    {
        internal string Key;
        internal string Name;
        internal TreeKind Kind;
        internal string Blurb;
        internal Skills.SkillType SkillType;
        /// <summary>
        /// Used only by sectors; validation keeps only names of known trees.
        /// </summary>
        internal List<string> Members = new List<string>();
        internal List<string> RevealWith = new List<string>();
        /// <summary>
        /// StyleFor and ForkFor are filled in only for trees of those kinds; RidesKey picks between
        /// them.
        /// </summary>
        internal string StyleFor = string.Empty;
        internal string ForkFor = string.Empty;
        internal string ForeignSkill = string.Empty;
        internal bool AlwaysShown;
        internal List<PerkNode> Nodes = new List<PerkNode>();

        /// <summary>
        /// Built on the first call to Node from Nodes as it stands at that moment and never
        /// rebuilt, so nodes added afterwards are not found; it uses the default comparer, which is
        /// case-sensitive.
        /// </summary>
        private Dictionary<string, PerkNode> _byId;

        internal bool IsSector
        {
            get { return Kind == TreeKind.Sector; }
        }

        internal bool IsStyle
        {
            get { return Kind == TreeKind.Style; }
        }

        internal bool IsFork
        {
            get { return Kind == TreeKind.Fork; }
        }

        internal bool IsForeign
        {
            get { return !string.IsNullOrEmpty(ForeignSkill); }
        }

        internal bool RidesAnotherSkill
        {
            get { return IsStyle || IsFork; }
        }

        /// <summary>
        /// Style is checked before fork; any other kind gives null.
        /// </summary>
        internal string RidesKey
        {
            get
            {
                if (IsStyle)
                {
                    return StyleFor;
                }
                if (IsFork)
                {
                    return ForkFor;
                }
                return null;
            }
        }

        /// <summary>
        /// Sums MaxRank over all nodes; for a stub tree that is 24.
        /// </summary>
        internal int TotalRanks
        {
            get
            {
                int total = 0;
                foreach (PerkNode n in Nodes)
                {
                    total += n.MaxRank;
                }
                return total;
            }
        }

        internal PerkNode Node(string id)
        {
            if (_byId == null)
            {
                // If two nodes share an id, the later one in Nodes is the one stored.
                _byId = new Dictionary<string, PerkNode>(Nodes.Count);
                foreach (PerkNode n in Nodes)
                {
                    _byId[n.Id] = n;
                }
            }
            PerkNode found;
            // TryGetValue throws ArgumentNullException when the id is null.
            return _byId.TryGetValue(id, out found) ? found : null;
        }
    }

    /// <summary>
    /// Builds a generic twelve-node tree for a skill that the database does not
    /// cover. The rows run from y=93 down to the capstone at y=8, holding
    /// 1, 2, 3, 2, 2, 1 and 1 nodes.
    /// </summary>
    internal static class StubTreeGenerator
    {
        /// <summary>
        /// Node positions in the 0-100 plane, max rank and required level, per slot.
        /// </summary>
        private static readonly float[,] Lattice = new float[,]
        {
            //    x     y    max   requiresLevel
            {  50f,  93f,   3f,    0f }, // 0  (x, y, max rank, required level)
            {  32f,  79f,   3f,   10f }, // 1
            {  68f,  79f,   2f,   10f }, // 2
            {  14f,  65f,   3f,   25f }, // 3
            {  50f,  65f,   2f,   25f }, // 4
            {  86f,  65f,   2f,   25f }, // 5
            {  32f,  51f,   2f,   45f }, // 6
            {  68f,  51f,   2f,   45f }, // 7
            {  14f,  37f,   1f,   60f }, // 8
            {  86f,  37f,   2f,   60f }, // 9
            {  50f,  22f,   1f,   75f }, // 10
            {  50f,   8f,   1f,  100f }, // 11
        };

        /// <summary>
        /// Parent indices per slot; a node requires each of its parents.
        /// </summary>
        private static readonly int[][] Edges = new int[][]
        {
            new int[0],       // 0
            new[] { 0 },      // 1 <- 0
            new[] { 0 },      // 2 <- 0
            new[] { 1 },      // 3 <- 1
            new[] { 1, 2 },   // 4 <- 1,2
            new[] { 2 },      // 5 <- 2
            new[] { 3, 4 },   // 6 <- 3,4
            new[] { 4, 5 },   // 7 <- 4,5
            new[] { 6 },      // 8 <- 6
            new[] { 7 },      // 9 <- 7
            new[] { 8, 9 },   // 10 <- 8,9
            new[] { 10 },     // 11
        };

        /// <summary>
        /// One generic name per slot.
        /// </summary>
        private static readonly string[] SlotNames = new string[]
        {
            "Practised Hand", "Steady Effort", "Quick Study", "Deep Groove",
            "Even Keel", "Second Nature", "Hard Won", "Long Practice",
            "Unbroken Habit", "Mastery", "Beyond Teaching", "Wyrd of the Craft"
        };

        /// <summary>
        /// A generic tree for a skill added by another mod. It never claims to
        /// know what the skill *does* - that knowledge is the mod's.
        /// </summary>
        internal static PerkTree Build(Skills.SkillType type, string displayName)
        {
            // Node ids are the key plus "_s" plus the slot, so slot 4 of key k is k_s4, and it
            // requires k_s1 and k_s2.
            string key = SkillKeys.Key(type);
            var tree = new PerkTree
            {
                Key = key,
                Name = displayName,
                Kind = TreeKind.Stub,
                SkillType = type,
                Blurb = "Auto-generated tree for a skill added by another mod. "
                    + "Generic bonuses, so it never claims to know what this skill does."
            };

            // The table's row count drives the loop, so Edges and SlotNames need at least twelve
            // entries.
            for (int slot = 0; slot < Lattice.GetLength(0); slot++)
            {
                // Table values are floats and are truncated back to int here and for
                // RequiresLevel.
                int maxRank = (int)Lattice[slot, 2];
                // Only slot 11 is marked capstone, and only slot 0 carries flavour text.
                var node = new PerkNode
                {
                    Id = key + "_s" + slot,
                    Name = SlotNames[slot],
                    X = Lattice[slot, 0],
                    Y = Lattice[slot, 1],
                    MaxRank = maxRank,
                    RequiresLevel = (int)Lattice[slot, 3],
                    Capstone = slot == 11,
                    TreeKey = key,
                    Flavour = slot == 0
                        ? "Generated. Edit perks.json to give it a real identity."
                        : "",
                    Ranks = BuildRanks(slot, maxRank, displayName)
                };
                // Every parent index is lower than its slot, so each requirement names a node of
                // this same tree.
                foreach (int parent in Edges[slot])
                {
                    node.Requires.Add(key + "_s" + parent);
                }
                tree.Nodes.Add(node);
            }
            return tree;
        }

        /// <summary>
        /// Generic rank text, true for any skill.
        /// </summary>
        private static List<string> BuildRanks(int slot, int maxRank, string skillName)
        {
            // One text per rank; slot 0 at rank 3 reads "+12% effectiveness with" plus the skill
            // name, and slot 9 at rank 2 reads "+10% effectiveness and -10% stamina".
            var ranks = new List<string>(maxRank);
            for (int r = 1; r <= maxRank; r++)
            {
                switch (slot)
                {
                    case 0: // Practised Hand
                    case 3: // Deep Groove
                        ranks.Add(string.Format("+{0}% effectiveness with {1}", r * 4, skillName));
                        break;
                    case 1: // Steady Effort
                    case 6: // Hard Won
                        ranks.Add(string.Format("-{0}% stamina cost for {1} actions", r * 6, skillName));
                        break;
                    case 2: // Quick Study
                    case 5: // Second Nature
                        ranks.Add(string.Format("+{0}% {1} experience gain", r * 8, skillName));
                        break;
                    case 4: // Even Keel
                    case 7: // Long Practice
                        // Slot 4 at rank 2 says the skill counts as 4 levels higher.
                        ranks.Add(string.Format("{0} counts as {1} levels higher", skillName, r * 2));
                        break;
                    // Slots 8, 10 and 11 have max rank 1 in the table, so their text does not
                    // scale with rank.
                    case 8: // Unbroken Habit
                        ranks.Add(skillName + " no longer degrades on death");
                        break;
                    case 9: // Mastery
                        ranks.Add(string.Format("+{0}% effectiveness and -{1}% stamina with {2}",
                            r * 5, r * 5, skillName));
                        break;
                    case 10: // Beyond Teaching
                        ranks.Add(skillName + " gains are doubled while below level 50");
                        break;
                    // Covers slot 11 and any slot number not listed above.
                    default: // Capstone
                        ranks.Add(skillName + " counts as 10 levels higher, and never falls below 50");
                        break;
                }
            }
            return ranks;
        }
    }
}
