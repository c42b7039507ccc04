/*
 * Builds a temporary four-node skill perk tree in the shared PerkDatabase and walks one PerkState
 * through PointMath's buy gates and Respec's refunds. The constructor starts the game, registers
 * the tree and forces FreeRespec on. Dispose removes the tree by its key and puts FreeRespec back,
 * so each test instance leaves the static database and config as it found them. Node ids and
 * prerequisites are both prefixed with the tree key by Add.
 */
using System;
using System.Collections.Generic;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Data;
using Xunit;

namespace Seldenor.Tests.Core
{
    /// <summary>
    /// xUnit disposes each test class instance after its test, which undoes the constructor's
    /// global changes.
    /// </summary>
    public class PerkRulesTests : IDisposable
    {
        private const string Key = "zz_core_rules_test";

        private readonly PerkTree _tree;
        private readonly PerkNode _root;
        private readonly PerkNode _mid;
        private readonly PerkNode _forkA;
        private readonly PerkNode _forkB;
        private readonly bool _freeRespec;

        public PerkRulesTests()
        {
            TheGame.Run();
            _tree = new PerkTree { Key = Key, Name = "Test Tree", Kind = TreeKind.Skill, SkillType = Skills.SkillType.Fishing };
            // Root has two ranks and no level gate.
            _root = Add("root", "Root", 2, 0);
            // Mid needs level 50 and a rank in Root.
            _mid = Add("mid", "Mid", 1, 50, "root");
            _forkA = Add("fork_a", "Fork A", 1, 0, "root");
            _forkB = Add("fork_b", "Fork B", 1, 0, "root");
            // Both forks share the exclusive group "fork", so taking one locks the other.
            _forkA.ExclusiveGroup = "fork";
            _forkB.ExclusiveGroup = "fork";
            PerkDatabase.AddTree(_tree);
            _freeRespec = ModConfig.FreeRespec.Value;
            ModConfig.FreeRespec.Value = true;
        }

        public void Dispose()
        {
            PerkDatabase.Trees.Remove(Key);
            ModConfig.FreeRespec.Value = _freeRespec;
        }

        /// <summary>
        /// Prefixes the id and each parent with the tree key, so the nodes cannot clash with real
        /// perk ids.
        /// </summary>
        private PerkNode Add(string id, string name, int maxRank, int level, params string[] requires)
        {
            var node = new PerkNode
            {
                Id = Key + "_" + id,
                Name = name,
                MaxRank = maxRank,
                RequiresLevel = level,
                TreeKey = Key,
                Requires = new List<string>(),
                Ranks = new List<string> { "r1", "r2" },
            };
            foreach (string parent in requires) node.Requires.Add(Key + "_" + parent);
            _tree.Nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Sets the high-water level for this tree key, which the point and level gates read.
        /// </summary>
        private PerkState StateAt(float level)
        {
            var state = new PerkState();
            state.HighWater[Key] = level;
            return state;
        }

        [Fact]
        public void BuyingFollowsTheGatesInOrderAndRefundsCostRespecPoints()
        {
            // Counts AllocationChanged events. Only the four successful buys are expected to raise
            // one.
            int events = 0;
            Action counter = () => events++;
            PerkEvents.AllocationChanged += counter;
            try
            {
                PerkState broke = StateAt(0f);
                // At level 0 no points are earned, so the points gate refuses the buy before any
                // other check.
                Assert.Equal(PointMath.Gate.NoPointsAvailable, PointMath.CanBuy(broke, _root, out string why));
                Assert.StartsWith("No perk points.", why);

                PerkState state = StateAt(49f);
                int earned = PointMath.Earned(state);
                // Points are earned by integer division, so with an interval of 10 a level of 49
                // would give 4.
                Assert.Equal(49 / PerkDatabase.PointInterval, earned);
                // With points available, the level gate is next: 49 is short of Mid's 50.
                Assert.Equal(PointMath.Gate.LevelTooLow, PointMath.CanBuy(state, _mid, out why));
                Assert.Equal("Mid needs Test Tree at 50; you are at 49.", why);

                state.RaiseHighWater(Key, 50f);
                // Once the level is met, the missing Root rank is reported.
                Assert.Equal(PointMath.Gate.MissingPrerequisite, PointMath.CanBuy(state, _mid, out why));
                Assert.Equal("Mid needs at least one rank in Root.", why);

                Assert.True(PointMath.TryBuy(state, _root, out string message));
                Assert.StartsWith("Root rank 1: r1", message);
                Assert.True(PointMath.TryBuy(state, _root, out _));
                // A third buy fails because Root is at its maximum of 2 ranks.
                Assert.False(PointMath.TryBuy(state, _root, out message));
                Assert.Equal("Root is already at maximum rank.", message);
                Assert.Equal(2, state.GetRank(_root.Id));

                Assert.True(PointMath.TryBuy(state, _mid, out _));
                Assert.True(PointMath.TryBuy(state, _forkA, out _));
                // Buying Fork A locks Fork B through their shared group.
                Assert.Equal(PointMath.Gate.ExclusiveLocked, PointMath.CanBuy(state, _forkB, out why));
                Assert.StartsWith("Fork A is taken.", why);

                // Four points are spent: two on Root, one on Mid and one on Fork A.
                Assert.Equal(4, PointMath.Spent(state));
                Assert.Equal(PointMath.Earned(state) - 4, PointMath.Available(state));
                Assert.Equal(4, events);

                // A refund costs a respec point unless respec is free; a cascade costs one, however many ranks it takes.
                ModConfig.FreeRespec.Value = false;
                Assert.False(Respec.TryRefund(state, _root, out message));
                Assert.Equal("No respec points. Craft an Unwoven Thread.", message);
                // Two respec points are granted. The second refund takes Root to zero and with it
                // Mid and Fork A, leaving nothing spent, yet each refund costs only one point.
                Respec.GrantPoints(state, 2);
                Assert.True(Respec.TryRefund(state, _root, out _));
                Assert.True(Respec.TryRefund(state, _root, out _));
                Assert.Equal(0, PointMath.Spent(state));
                Assert.Equal(0, state.RespecPoints);
                ModConfig.FreeRespec.Value = true;
                PointMath.TryBuy(state, _root, out _);
                // With free respec, a refund succeeds even with zero respec points.
                Assert.True(Respec.TryRefund(state, _root, out _));
            }
            finally
            {
                // Unsubscribes so later tests do not keep incrementing this counter.
                PerkEvents.AllocationChanged -= counter;
            }
        }
    }
}
