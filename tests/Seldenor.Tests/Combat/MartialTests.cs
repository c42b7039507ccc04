/*
 * Drives the martial abilities through console key presses and drives KataRunner directly, then
 * checks the results against a troll's health and the runner's state. The first test clears and
 * buys two jump abilities. It cycles the ready one with B and fires it with V, then swaps weapons
 * and fires each grip's art with G. Before each firing the skill is set to 0 and stamina is topped
 * up, so the damage equals the weapon's base total times the art's multiplier. The second test
 * builds throwaway katas and steps them through KataRunner.Advance, whose shared Active chain
 * carries from call to call, so the order of calls and waits matters.
 */
using Seldenor.Martial;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Combat
{
    [CleanGame]
    public class MartialTests
    {
        [Fact]
        public void Job45_AbilityKeyUsesTheSelectedAbilityCycleKeySelectsTheNextAndTheArtKeyRunsTheGripsArt()
        {
            Fight.Clean();
            Character troll = Fight.Spawned("Troll");
            // FaceFrom hands back a delegate that undoes the facing, and finally calls it even
            // when an assertion fails.
            var restore = Fight.FaceFrom(troll);
            try
            {
                Fight.EmptyHands();
                // Jump is cleared here and again in finally, so V reports no abilities and later
                // tests start without the two bought here.
                TheGame.Run("nsg.clear jump");
                Assert.Contains("No active abilities yet", TheGame.Run("press V"));

                Fight.Take("jump", 100, "jp11", "jp12"); // Thunderfoot and Himinfall
                // Two presses must pass through both abilities; only their presence is asserted,
                // not which one came first.
                string cycled = TheGame.Run("press B") + TheGame.Run("press B");
                Assert.Contains("Ready: Himinfall", cycled);
                Assert.Contains("Ready: Thunderfoot", cycled);
                // If two presses left Himinfall ready, one more press moves to the other of the
                // two, so V below fires Thunderfoot whichever ability the cycle started on.
                if (!cycled.EndsWith("Ready: Thunderfoot\n")) TheGame.Run("press B");

                TheGame.Run("wait 2");
                // With skill 0 and stamina refilled, the expected damage below can be computed
                // from the weapon alone.
                TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Unarmed, 0f);
                TheGame.Player.AddStamina(100f);
                float before = troll.GetHealth();
                TheGame.Run("press V");                      // Slam: fists (5 blunt) x2 on all within 5 m
                // Fists deal 5 blunt, and the art doubles it, so health falls by exactly 10,
                // compared to two decimal places.
                Assert.Equal(before - 5f * 2f, troll.GetHealth(), 2);
                Assert.Contains("Thunderfoot in", TheGame.Run("press V")); // cooling down
                // The refused second press leaves health where the first firing put it.
                Assert.Equal(before - 10f, troll.GetHealth(), 2);

                var sword = Fight.Give("SwordBronze");         // one hand: Steady Blade
                // The sword's base total at its own quality, with no skill factor, is what a x1
                // Cut should remove.
                float edge = sword.GetDamage(sword.m_quality, 1f).GetTotalDamage();
                TheGame.Run("wait 2");
                TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Swords, 0f);
                TheGame.Player.AddStamina(100f);
                before = troll.GetHealth();
                TheGame.Run("press G");                       // Cut, x1
                Assert.Equal(before - edge, troll.GetHealth(), 2);

                // Hands are emptied first so the sword does not stay equipped, and the grip is
                // judged from the axe alone.
                Fight.EmptyHands();
                var axe = Fight.Give("Battleaxe");             // two hands: Long Arc
                float heavy = axe.GetDamage(axe.m_quality, 1f).GetTotalDamage();
                TheGame.Run("wait 2");
                TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Axes, 0f);
                TheGame.Player.AddStamina(100f);
                before = troll.GetHealth();
                TheGame.Run("press G");                       // Cleave, x1.3
                // For example, an axe total of 50 should take 65 off the troll.
                Assert.Equal(before - heavy * 1.3f, troll.GetHealth(), 2);
            }
            finally
            {
                // Facing is restored before the hands are emptied and the abilities cleared.
                restore();
                Fight.EmptyHands();
                TheGame.Run("nsg.clear jump");
            }
        }

        /// <summary>
        /// Builds a kata with Grip.Empty and the given number of strike beats, named "id beat 1"
        /// upward, each with a 0.5 s window and the same stamina cost.
        /// </summary>
        private static Kata MakeKata(string id, int beats, float stamina = 0f)
        {
            var kata = new Kata { Id = id, Name = "Kata " + id, Grip = Grip.Empty };
            for (int i = 1; i <= beats; i++)
                kata.Steps.Add(new KataStep { Name = id + " beat " + i, Kind = StepKind.Strike, Stamina = stamina, Window = 0.5f });
            return kata;
        }

        [Fact]
        public void KataStepsWithinItsWindowEndsOnTheLastBeatStartsOverWhenLateOrSwitchedAndNeedsTheStamina()
        {
            // The wait lets any chain from an earlier test lapse, so Active starts null.
            TheGame.Run("wait 2");
            Player p = TheGame.Player;
            Kata kata = MakeKata("zz_steps", 3);
            try
            {
                Assert.Null(KataRunner.Active);
                // Advance returns the step it performed; with no chain running, that is the first
                // beat.
                Assert.Same(kata.Steps[0], KataRunner.Advance(p, kata));
                // A wait equal to the step's 0.5 s window still lets the second beat follow.
                TheGame.Run("wait 0.5");
                Assert.Same(kata.Steps[1], KataRunner.Advance(p, kata));
                // The third beat follows at once and, being the last, clears Active.
                Assert.Same(kata.Steps[2], KataRunner.Advance(p, kata));
                Assert.Null(KataRunner.Active);                // the last beat ends it

                Assert.Same(kata.Steps[0], KataRunner.Advance(p, kata));
                // 1.5 s is three windows, so the chain is dropped and the next Advance starts over
                // at beat one.
                TheGame.Run("wait 1.5");                       // the window runs out
                Assert.Null(KataRunner.Active);
                Assert.Same(kata.Steps[0], KataRunner.Advance(p, kata));

                Kata other = MakeKata("zz_other", 2);          // another kata mid-chain starts at its first beat
                // Starting another kata while zz_steps sits at its first beat replaces the chain
                // rather than continuing it.
                Assert.Same(other.Steps[0], KataRunner.Advance(p, other));
                Assert.Same(other, KataRunner.Active);

                // A cost of a million per beat is more stamina than the player has, so Advance
                // returns null.
                Kata tired = MakeKata("zz_tired", 2, 1e6f);
                // The wait first lets the zz_other chain lapse, so the null Active below comes
                // from the refusal alone.
                TheGame.Run("wait 2");
                Assert.Null(KataRunner.Advance(p, tired));
                Assert.Null(KataRunner.Active);
            }
            finally
            {
                // The final wait keeps any chain from carrying into the next test.
                TheGame.Run("wait 2");
            }
        }
    }
}
