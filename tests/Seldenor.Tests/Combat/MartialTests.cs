using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Combat
{
    [CleanGame]
    public class MartialTests
    {
        [Fact]
        public void ArtKeyRunsTheArtOfTheGripBeatByBeat()
        {
            Fight.Clean();
            Character troll = Fight.Spawned("Troll");
            var restore = Fight.FaceFrom(troll);
            try
            {
                Fight.EmptyHands();
                var sword = Fight.Give("SwordBronze");
                float edge = sword.GetDamage(sword.m_quality, 1f).GetTotalDamage();
                TheGame.Run("wait 2");
                TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Swords, 0f);
                TheGame.Player.AddStamina(100f);
                float before = troll.GetHealth();
                TheGame.Run("press G");                       // Steady Blade: Cut, x1
                Assert.Equal(before - edge, troll.GetHealth(), 2);
                TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Swords, 0f);
                before = troll.GetHealth();
                TheGame.Run("press G");                       // Return, x1.1
                Assert.Equal(before - edge * 1.1f, troll.GetHealth(), 2);

                Fight.EmptyHands();
                var axe = Fight.Give("Battleaxe");             // two hands: Long Arc
                float heavy = axe.GetDamage(axe.m_quality, 1f).GetTotalDamage();
                TheGame.Run("wait 2");
                TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Axes, 0f);
                TheGame.Player.AddStamina(100f);
                before = troll.GetHealth();
                TheGame.Run("press G");                       // Cleave, x1.3
                Assert.Equal(before - heavy * 1.3f, troll.GetHealth(), 2);
            }
            finally
            {
                restore();
                Fight.EmptyHands();
            }
        }

        [Fact]
        public void AbilityKeyUsesTheSelectedOwnedAbilityAndCycleKeySelectsTheNext()
        {
            Character troll = Fight.Spawned("Troll");
            var restore = Fight.FaceFrom(troll);
            try
            {
                Fight.EmptyHands();
                TheGame.Run("nsg.clear jump");
                Assert.Contains("No active abilities yet", TheGame.Run("press V"));

                Fight.Take("jump", 100, "jp11", "jp12"); // Thunderfoot and Himinfall
                string cycled = TheGame.Run("press B") + TheGame.Run("press B");
                Assert.Contains("Ready: Himinfall", cycled);
                Assert.Contains("Ready: Thunderfoot", cycled);
                if (!cycled.EndsWith("Ready: Thunderfoot\n")) TheGame.Run("press B");

                TheGame.Run("wait 2");
                TheGame.Player.GetSkills().SetSkillLevel(Skills.SkillType.Unarmed, 0f);
                TheGame.Player.AddStamina(100f);
                float before = troll.GetHealth();
                TheGame.Run("press V");                      // Slam: fists (5 blunt) x2 on all within 5 m
                Assert.Equal(before - 5f * 2f, troll.GetHealth(), 2);
                Assert.Contains("Thunderfoot in", TheGame.Run("press V")); // cooling down
                Assert.Equal(before - 10f, troll.GetHealth(), 2);
            }
            finally
            {
                restore();
                TheGame.Run("nsg.clear jump");
            }
        }
    }
}
