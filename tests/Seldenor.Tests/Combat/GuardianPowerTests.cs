/*
 * Checks that pressing the power key applies Eikthyr's guardian power for 300 s, starts the
 * player's full cooldown and trains Idol Usage. With the idol perks bought, the duration grows and
 * the cooldown shrinks.
 */
using System.Linq;
using Seldenor.Progression;
using Xunit;

namespace Seldenor.Tests.Combat
{
    [CleanGame]
    public class GuardianPowerTests
    {
        /// <summary>
        /// Zeroes the cooldown so the key always fires, presses F, and returns the newest status
        /// effect whose name starts with GP_Eikthyr.
        /// </summary>
        private static StatusEffect Use()
        {
            Player p = TheGame.Player;
            p.m_guardianPowerCooldown = 0f;
            TheGame.Run("press F");
            return p.GetSEMan().GetStatusEffects().Last(se => se.name.StartsWith("GP_Eikthyr"));
        }

        [Fact]
        public void Job48_PowerKeyUsesThePowerLongerAndCoolsDownSoonerByTheIdolPerks()
        {
            Player p = TheGame.Player;
            // The power is looked up by the stable hash of its name and set directly on the
            // player.
            p.m_guardianPower = ObjectDB.instance.GetStatusEffect("GP_Eikthyr".GetStableHashCode());
            TheGame.Run("nsg.clear idolusage");
            float idol = p.GetSkills().GetSkillLevel(CustomSkills.IdolUsage);
            StatusEffect plain = Use();
            Assert.Equal(300f, plain.m_ttl, 2);
            Assert.Equal(p.m_guardianPowerCooldownTime, p.m_guardianPowerCooldown, 2);
            Assert.True(p.GetSkills().GetSkillLevel(CustomSkills.IdolUsage) > idol); // a use trains Idol Usage

            // Expected values: 300 × 1.12 = 336 s of duration, and a cooldown of 0.84 × the
            // player's cooldown time.
            Fight.Take("idolusage", 100, "id3", "id2", "id2"); // +12% duration; -16% cooldown
            try
            {
                StatusEffect power = Use();
                Assert.Equal(300f * 1.12f, power.m_ttl, 2);
                Assert.Equal(p.m_guardianPowerCooldownTime * 0.84f, p.m_guardianPowerCooldown, 2);
            }
            finally { TheGame.Run("nsg.clear idolusage"); }
        }
    }
}
