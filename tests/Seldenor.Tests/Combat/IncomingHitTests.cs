using Xunit;

namespace Seldenor.Tests.Combat
{
    [CleanGame]
    public class IncomingHitTests
    {
        /// <summary>The creature's blow on the player (the game's part), returned after it landed.</summary>
        private static HitData Blow(Character from, float blunt, HitData.HitType type = HitData.HitType.EnemyHit)
        {
            var hit = new HitData { m_hitType = type, m_pushForce = 20f };
            hit.m_damage.m_blunt = blunt;
            if (from != null) hit.SetAttacker(from);
            TheGame.Player.Damage(hit);
            return hit;
        }

        [Fact]
        public void ThornsReflectTheBlowAndTheCapAndKnockbackPerksCutWhatIsTaken()
        {
            Fight.Clean();
            Character wolf = Fight.Spawned("Wolf");
            Player p = TheGame.Player;
            Fight.EmptyHands();
            try
            {
                Fight.Take("shield", 10, "sh1");         // thorns 5%
                Fight.Take("armor", 100, "ar7", "ar6"); // hits capped at 40% of max health; knockback taken -15%
                p.SetHealth(p.GetMaxHealth());
                float blow = p.GetMaxHealth() * 0.9f;
                float wolfBefore = wolf.GetHealth();

                HitData hit = Blow(wolf, blow);

                var capped = new HitData();
                capped.m_damage.m_blunt = p.GetMaxHealth() * 0.4f; // 90% capped to 40%, then the body armour
                capped.ApplyArmor(p.GetBodyArmor());
                Assert.Equal(capped.GetTotalDamage(), hit.GetTotalDamage(), 2); // what landed (ar6 may heal 5 after it)
                Assert.Equal(wolfBefore - blow * 0.05f, wolf.GetHealth(), 2); // 5% of the blow as dealt
                Assert.Equal(20f * 0.85f, hit.m_pushForce, 3);
            }
            finally
            {
                TheGame.Run("nsg.clear shield", "nsg.clear armor");
                p.SetHealth(p.GetMaxHealth());
            }
        }

        [Fact]
        public void FallGraceForgivesOnlyFallsWithinTheSquareOfItsMetres()
        {
            Fight.Clean();
            Player p = TheGame.Player;
            Fight.EmptyHands();
            try
            {
                Fight.Take("jump", 30, "jp4"); // grace 2 m: falls up to 4 damage
                p.SetHealth(p.GetMaxHealth());
                Blow(null, 4f, HitData.HitType.Fall);
                Assert.Equal(p.GetMaxHealth(), p.GetHealth(), 2);
                Blow(null, 5f, HitData.HitType.Fall);
                Assert.Equal(p.GetMaxHealth() - 5f, p.GetHealth(), 2);
                Blow(null, 4f, HitData.HitType.EnemyHit); // not a fall: taken
                Assert.Equal(p.GetMaxHealth() - 9f, p.GetHealth(), 2);
            }
            finally
            {
                TheGame.Run("nsg.clear jump");
                p.SetHealth(p.GetMaxHealth());
            }
        }
    }
}
