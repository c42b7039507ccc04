/*
 * Prints one checklist screen. It shows whether this client's database fingerprint matches the one
 * in config, whether each patched subsystem found what it needed, and how many trees, nodes and
 * effect clauses loaded. Then comes one aligned row per effect family. Each row weighs three
 * numbers: what the database declares (ship), what this character actually reaches (yours), and
 * how often the effect happened this session. Report maps them to one of four states. The figures
 * come from walking PerkDatabase.Trees, with the live ones drawn from PerkState.Current ranks or
 * EffectAggregator totals.
 */
namespace Seldenor.Commands
{
    using System.Collections.Generic;
    using Jotunn.Entities;

    /// <summary>
    /// <c>nsg.check</c> &#8212; one screen that says what is installed, what is applied, and
    /// what has fired.
    /// </summary>
    internal sealed class CheckCommand : ConsoleCommand
    {
        /// <summary>
        /// One place for the row geometry: state at a fixed column so <c>FIRED</c> and
        /// <c>quiet</c> cannot drift apart, which is the whole point of the readout.
        /// </summary>
        private const string LineFormat = "  {0,-10} {1,-6}{2,5}{3,6}   {4}";

        /// <summary>
        /// The kinds that make up the yields row; a clause counts toward the row if its Kind is any
        /// one of these.
        /// </summary>
        private static readonly Effects.EffectKind[] YieldKinds =
        {
            Effects.EffectKind.YieldTreePct,
            Effects.EffectKind.YieldOrePct,
            Effects.EffectKind.YieldForagePct,
            Effects.EffectKind.YieldKillPct,
        };

        /// <summary>
        /// The same grouping for the flight row, which covers projectile damage, speed, drop and
        /// pierce bonuses.
        /// </summary>
        private static readonly Effects.EffectKind[] FlightKinds =
        {
            Effects.EffectKind.ProjectileDamagePct,
            Effects.EffectKind.ProjectileSpeedPct,
            Effects.EffectKind.ProjectileDropPct,
            Effects.EffectKind.ProjectilePiercePct,
        };

        public override string Name => "nsg.check";
        public override string Help => "The first-run checklist: which subsystems are armed, and which have fired.";

        public override void Run(string[] args)
        {
            Output.Print("--- Seldenor check ---");

            string fingerprint = Core.DatabaseGuard.Mine;
            string server = Config.ModConfig.DatabaseFingerprint?.Value;
            // A missing or empty config fingerprint counts as a match, so MISMATCH appears only
            // when a different non-empty value is present.
            if (string.IsNullOrEmpty(server) || server == fingerprint)
            {
                Output.Print("  database   OK      " + Core.DatabaseGuard.Describe(fingerprint));
            }
            else
            {
                Output.Print("  database   MISMATCH server has " + Core.DatabaseGuard.Describe(server)
                    + ", you have " + Core.DatabaseGuard.Describe(fingerprint) + " - see nsg.fingerprint");
            }

            // Each line reads one subsystem's Available flag; the refunds and awareness lines also
            // append their session counters when armed.
            Output.Print(Combat.DualWieldEquip.Available ? "  dualwield  armed" : "  dualwield  OFF     it could not find what it needed and disabled itself");
            Output.Print(Combat.Durability.Available ? "  durability armed" : "  durability OFF     Valheim's drain methods changed shape");
            Output.Print(Combat.ArmourPen.Available ? "  armourpen  armed" : "  armourpen  OFF     HitData.ApplyArmor changed shape");
            Output.Print(Combat.HarvestDamage.Available ? "  harvest    armed" : "  harvest    OFF     a Damage method changed shape");
            Output.Print(Combat.StationReach.Available ? "  stations   armed" : "  stations   OFF     CraftingStation's range statics changed shape");
            Output.Print(Combat.CraftRefund.Available ? "  refunds    armed   " + Combat.CraftRefund.Refunded + " material(s) back" : "  refunds    OFF     Player.ConsumeResources changed shape");
            Output.Print(Creatures.Awareness.Available ? "  awareness  armed   " + Creatures.Awareness.Shed + " pursuer(s) shed" : "  awareness  OFF     MonsterAI.SetTarget moved");
            Output.Print(Combat.Guard.ParryWindowAvailable ? "  parry      armed" : "  parry      OFF     window widening disabled itself; other block perks fine");

            // Every node counts, but a node with null Effects adds no clauses. For example, trees
            // of 10 and 6 nodes holding 14 clauses between them print 2 tree(s), 16 node(s), 14
            // effect clause(s).
            int nodeCount = 0;
            int clauseCount = 0;
            foreach (Data.PerkTree tree in Data.PerkDatabase.Trees.Values)
            {
                foreach (Data.PerkNode node in tree.Nodes)
                {
                    nodeCount++;
                    if (node.Effects != null)
                    {
                        clauseCount += node.Effects.Count;
                    }
                }
            }
            // An empty database is called out here because every row below would then read ABSENT
            // unless something had fired.
            Output.Print(Data.PerkDatabase.Trees.Count > 0
                ? string.Format("  database   {0} tree(s), {1} node(s), {2} effect clause(s)", Data.PerkDatabase.Trees.Count, nodeCount, clauseCount)
                : "  database   EMPTY - no trees loaded, so every line below is meaningless. This is the fault, not the subsystems.");

            // Armed, live and fired are three different facts. Armed is a capability this
            // database declares; live means a lit perk in THIS save actually reaches it;
            // fired is whatever has happened since.
            Output.Print(string.Format(LineFormat, string.Empty, "state", "ship", "yours", "evidence"));

            // On the triggers row, ship is TriggeredPerkCount, yours counts lit perks (not
            // clauses) with a delivered trigger clause, and the fired figure counts trigger kinds
            // seen, not individual firings.
            Report("triggers", Effects.TriggerRuntime.TriggeredPerkCount, LiveTriggers(), TriggerCount(), "chop a tree, land a parry, tap a fermenter");
            Report("splash", Combat.Splash.ClauseCount, Combat.Splash.LiveCount, Combat.Splash.HitsThisSession, "hit something with a crowd behind it");
            Report("afflict", Effects.Afflictions.ClauseCount, Effects.Afflictions.LiveCount, Effects.Afflictions.AppliedThisSession, "land a knife hit with Venom Work");
            // The yields and flight rows mix units: ship counts delivered clauses naming the
            // kinds, while yours counts how many of the four kinds have a nonzero aggregate
            // percentage for some skill, so yours never exceeds 4.
            Report("yields", YieldClauses(), LiveYields(), Progression.Yields.GrantedThisSession, "mine a vein with Rich Seam");
            Report("flight", FlightClauses(), LiveFlight(), Combat.Projectiles.ShotsShapedThisSession, "loose an arrow with Long Shot");

            int emoteCount = Emotes.EmoteLibrary.All.Count;
            int performed = Emotes.Emotes.PerformedThisSession;
            // Emotes bypass Report. The state is only done or quiet, ship is the library size, and
            // yours is always a dash.
            Output.Print(string.Format(LineFormat, "emotes", performed > 0 ? "done" : "quiet", emoteCount, "-", performed > 0 ? performed + " performed this session" : "none yet - try nsg.emote rawr"));

            // Until Pies.Scanned is true the count is not shown at all, only a prompt to run the
            // command in a world.
            Output.Print(Kitchen.Pies.Scanned
                ? string.Format("  pies       {0,3}  planned from this ", Kitchen.Pies.Count) + "modlist's ingredients - nsg.pies to see them"
                : "  pies       larder not read yet - run this in a world");

            // Printed only when at least one affliction clause names a status effect the game
            // lacks; nsg.effects lists the names it does have.
            int unresolved = Effects.Afflictions.UnresolvedCount();
            if (unresolved > 0)
            {
                Output.Print(string.Format("  effects    {0} affliction clause(s) name a status effect ", unresolved) +
                             "this game does not have. Run nsg.effects and fix the name in perks.json.");
            }

            Output.Print("Only ABSENT is a fault. 'unused' means you have not bought a perk that uses it; "
                + "'quiet' means you have and have not used it yet. 'ship' is what the mod declares, 'yours' is what this character has taken.");
        }

        /// <summary>
        /// Trigger kinds that have fired at least once this session.
        /// </summary>
        private static int TriggerCount()
        {
            // Counts only entries of TriggerBus.Observed with a positive value, so a kind present
            // with zero is skipped. Kinds seen 5, 0 and 2 times give 2.
            int kindsFiring = 0;
            foreach (KeyValuePair<Effects.TriggerKind, int> pair in Effects.TriggerBus.Observed)
            {
                if (pair.Value > 0)
                {
                    kindsFiring++;
                }
            }
            return kindsFiring;
        }

        /// <summary>
        /// Lit perks in THIS save that carry a triggered clause. Zero means the capability is
        /// armed but nothing the player has taken reaches it &#8212; reported as
        /// <c>unused</c>, which is the honest answer rather than a fault.
        /// </summary>
        private static int LiveTriggers()
        {
            // With no current state the answer is 0, which Report shows as unused whenever ship is
            // positive.
            Core.PerkState state = Core.PerkState.Current;
            if (state == null)
            {
                return 0;
            }

            int live = 0;
            foreach (Data.PerkTree tree in Data.PerkDatabase.Trees.Values)
            {
                foreach (Data.PerkNode node in tree.Nodes)
                {
                    // A node with rank 0 is not lit, so its clauses are not looked at.
                    if (node.Effects == null || state.GetRank(node.Id) <= 0)
                    {
                        continue;
                    }
                    foreach (Effects.EffectSpec spec in node.Effects)
                    {
                        // Pending clauses are ignored, and the break counts a node once even when
                        // several of its clauses carry triggers, so the figure is perks, not
                        // clauses.
                        if (!spec.IsPending && spec.HasTrigger)
                        {
                            live++;
                            break;
                        }
                    }
                }
            }
            return live;
        }

        private static int YieldClauses()
        {
            // Clause count for the yields row's ship column.
            return ClausesNaming(YieldKinds);
        }

        private static int FlightClauses()
        {
            return ClausesNaming(FlightKinds);
        }

        private static int LiveYields()
        {
            // Kind count for the yields row's yours column, read from aggregated totals rather
            // than from ranks.
            return KindsInPlay(YieldKinds);
        }

        private static int LiveFlight()
        {
            return KindsInPlay(FlightKinds);
        }

        /// <summary>
        /// Delivered clauses naming any of the given kinds, across every tree.
        /// </summary>
        private static int ClausesNaming(Effects.EffectKind[] kinds)
        {
            // A clause adds at most one even if the kinds array repeats a kind, and pending
            // clauses are skipped, matching the delivered-only rule in LiveTriggers.
            int count = 0;
            foreach (Data.PerkTree tree in Data.PerkDatabase.Trees.Values)
            {
                foreach (Data.PerkNode node in tree.Nodes)
                {
                    if (node.Effects == null)
                    {
                        continue;
                    }
                    foreach (Effects.EffectSpec spec in node.Effects)
                    {
                        if (spec.IsPending)
                        {
                            continue;
                        }
                        for (int i = 0; i < kinds.Length; i++)
                        {
                            if (spec.Kind == kinds[i])
                            {
                                count++;
                                break;
                            }
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts kinds, not clauses: a kind is in play when EffectAggregator.Pct returns nonzero
        /// for it, for all skills or for any one skill (every shipped flight clause names bows or
        /// spears). A +10 and a -10 bonus that cancel to 0 therefore count as not in play.
        /// </summary>
        private static int KindsInPlay(Effects.EffectKind[] kinds)
        {
            int live = 0;
            for (int i = 0; i < kinds.Length; i++)
            {
                foreach (Skills.SkillType skill in System.Enum.GetValues(typeof(Skills.SkillType)))
                {
                    if (Effects.EffectAggregator.Pct(kinds[i], skill) != 0f)
                    {
                        live++;
                        break;
                    }
                }
            }
            return live;
        }

        /// <summary>
        /// One row, four states, each meaning something different:
        /// <list type="bullet">
        /// <item><description><c>FIRED</c> &#8212; it happened, so the code path reads.</description></item>
        /// <item><description><c>ABSENT</c> &#8212; armed is 0, this database declares no clauses for it. A fault, in the mod or its data.</description></item>
        /// <item><description><c>unused</c> &#8212; armed, but no lit perk in this save uses it. Not a fault; the player simply has not bought one.</description></item>
        /// <item><description><c>quiet</c> &#8212; armed and used, just not seen yet.</description></item>
        /// </list>
        /// </summary>
        private static void Report(string label, int armed, int live, int fired, string how)
        {
            // Order matters: a fired count wins over everything, so a row with armed 0 and fired 3
            // still shows FIRED, and ABSENT is reachable only when nothing has fired.
            if (fired > 0)
            {
                Output.Print(string.Format(LineFormat, label, "FIRED", armed, live, fired + " so far"));
            }
            else if (armed <= 0)
            {
                Output.Print(string.Format(LineFormat, label, "ABSENT", armed, live, "this database declares no clauses for it - that is a fault in the mod, not in your save"));
            }
            else if (live <= 0)
            {
                // Armed but not reached by any lit perk. For example, armed 4, live 0, fired 0
                // lands here.
                Output.Print(string.Format(LineFormat, label, "unused", armed, live, "working, but you have taken no perk that uses it - buy one and this goes quiet, then FIRED"));
            }
            else
            {
                // Armed and reached but not yet fired; the caller's how text names the action that
                // should make it fire.
                Output.Print(string.Format(LineFormat, label, "quiet", armed, live, "not seen yet - " + how));
            }
        }
    }
}
