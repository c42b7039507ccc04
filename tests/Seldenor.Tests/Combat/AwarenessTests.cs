/*
 * Two tests on a fresh game drive the player through console commands and the Fight helpers, and
 * read static counters as baselines before acting. The first strikes two wolves so both pursue,
 * takes perk ua8 and runs off. It then checks that the wolf beyond 20 m drops the player while the
 * one within keeps him, and that Awareness.Shed grows by exactly the pursuers beyond. With the
 * perk cleared, nobody is dropped. The second checks that a step in equipped clown boots makes an
 * untargeted boar target and alert on the player, while a step without them does not. Both put the
 * player back in finally.
 */
using System;
using Seldenor.Content;
using Seldenor.Creatures;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Combat
{
    [CleanGame]
    public class AwarenessTests
    {
        [Fact]
        public void Job46_PursuerLeftBeyondTheSlipAwayDistanceLosesThePlayerAndOneWithinKeepsIt()
        {
            Fight.Clean();
            Character far = Fight.Spawned("Wolf");
            Character near = Fight.Spawned("Wolf");
            // 10 m apart along z (spawns come 3 m apart), so that each is the nearest wolf when struck from 2 m.
            near.transform.position = far.transform.position + new Vector3(0f, 0f, 10f);
            Transform t = TheGame.Player.transform;
            Vector3 home = t.position;
            try
            {
                Fight.Take("unarmored", 100, "ua8"); // rank 1: beyond 20 m
                foreach (var wolf in new[] { far, near })
                {
                    t.position = wolf.transform.position - new Vector3(0f, 0f, 2f);
                    TheGame.Run("hit Wolf");
                    Assert.Same(TheGame.Player, wolf.GetComponent<MonsterAI>().GetTargetCreature()); // struck: it pursues
                }
                // Run off: 25 m from the far wolf, 10 m from the near one.
                t.position = far.transform.position + new Vector3(0f, 0f, 25f);
                // The near wolf is placed relative to the player's new spot, so it ends 10 m away
                // whatever the earlier moves did.
                near.transform.position = t.position + new Vector3(0f, 0f, -10f);
                // Every pursuer beyond 20 m is counted, not only the far wolf, so any other
                // monster already chasing the player is included in the expected Shed.
                int pursuersBeyond = 0;
                foreach (var c in Character.GetAllCharacters())
                    if (c.GetComponent<MonsterAI>()?.GetTargetCreature() == TheGame.Player
                        && Vector3.Distance(c.transform.position, t.position) > 20f) pursuersBeyond++;
                // Shed is a static counter that may carry counts from earlier work, so the
                // assertion below compares its growth, not its value.
                int shed = Awareness.Shed;
                TheGame.Run("wait 1.2");
                Assert.Null(far.GetComponent<MonsterAI>().GetTargetCreature());
                Assert.Same(TheGame.Player, near.GetComponent<MonsterAI>().GetTargetCreature());
                Assert.Equal(shed + pursuersBeyond, Awareness.Shed);

                // Without the perk nobody is shed.
                TheGame.Run("nsg.clear unarmored");
                // The far wolf was dropped above, so it is aimed at the player again by hand; with
                // the perk cleared it must still hold him after the same wait.
                far.GetComponent<MonsterAI>().SetTarget(TheGame.Player);
                TheGame.Run("wait 1.2");
                Assert.Same(TheGame.Player, far.GetComponent<MonsterAI>().GetTargetCreature());
            }
            finally
            {
                // Runs even when an assertion fails, so the player is not left moved or holding
                // the perk.
                t.position = home;
                TheGame.Run("nsg.clear unarmored");
            }
        }

        [Fact]
        public void ClownBootsDrawAnUntargetedMonsterWhenTheWearerSteps()
        {
            Character boar = Fight.Spawned("Boar");
            Transform t = TheGame.Player.transform;
            Vector3 home = t.position;
            // Given but not worn, so the first step below is a control with the boots off.
            var boots = Fight.Give("nsg_clown_boots", equip: false);
            Assert.Equal("Clown Boots", boots.m_shared.m_name);
            try
            {
                t.position = boar.transform.position - new Vector3(0f, 0f, 10f);
                TheGame.Run("wait 1.6");
                t.position += new Vector3(0f, 0f, 2f); // a step, boots off
                TheGame.Run("wait 1.6");
                // The step without boots must not draw the boar; otherwise the check after
                // equipping would prove nothing.
                Assert.Null(boar.GetComponent<MonsterAI>().GetTargetCreature());

                Assert.True(TheGame.Player.EquipItem(boots));
                // Drawn is static, so only its increase is asserted.
                int drawn = ClownBoots.Drawn;
                t.position += new Vector3(0f, 0f, 2f); // a step, boots on
                TheGame.Run("wait 1.6");
                Assert.Same(TheGame.Player, boar.GetComponent<MonsterAI>().GetTargetCreature());
                Assert.True(boar.GetComponent<MonsterAI>().IsAlerted());
                Assert.True(ClownBoots.Drawn > drawn);
            }
            finally
            {
                TheGame.Player.UnequipItem(boots, false);
                t.position = home;
            }
        }
    }
}
