using System.Linq;
using Xunit;

namespace Seldenor.Tests.Combat
{
    /// <summary>Job 41: blows and falls the player takes, through `struck` and `fall`.</summary>
    [CleanGame]
    public class IncomingHitTests
    {
        [Fact]
        public void Job41_ThornsReturnAShareAndTheCapAndKnockbackPerksCutWhatIsTaken()
        {
            Fight.Clean();
            Fight.Take("shield", 10, "sh1");         // Spiked Rim: thorns 5%
            Fight.Take("armor", 100, "ar7", "ar6"); // hits capped at 40% of max health; knockback taken -15%; Padding (ar2) on the way: 2 armour
            TheGame.Run("spawn Troll", "wait 0.3");

            string printed = TheGame.Run("struck Troll");

            // The troll's 60 is capped to 40 of the 100, then the 2 armour; 5% of the 60 as dealt goes back.
            Assert.Contains("Troll struck you for " + (40f * 100f / 102f).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + ": health ", printed);
            Assert.Contains("pushed with force 17", printed); // 20 less 15%
            Assert.Contains("Troll took 3 back: health 597/600", printed);
        }

        [Fact]
        public void ADeflectedBlowLandsNothingAndPushesNothing()
        {
            Fight.Clean();
            Fight.Take("unarmored", 10, "ua3", "ua3"); // 10% chance to deflect while unarmoured
            TheGame.Run("spawn Boar", "wait 0.3");
            int Seed(bool deflects) => Enumerable.Range(1, 100).First(s => { UnityEngine.Random.InitState(s); return UnityEngine.Random.value < 0.1f == deflects; });

            UnityEngine.Random.InitState(Seed(true));
            string deflected = TheGame.Run("struck Boar");
            UnityEngine.Random.InitState(Seed(false));
            string landed = TheGame.Run("struck Boar");

            Assert.Contains("Deflected", deflected);
            Assert.Contains("Boar struck you for 0: health 100/100, pushed with force 0", deflected);
            Assert.Contains("Boar struck you for 10: health 90/100, pushed with force 20", landed);
        }

        [Fact]
        public void FallGraceForgivesAShortFallNotALongOne()
        {
            Fight.Clean();
            Assert.Contains("Fell 4.5 m: took 4,", TheGame.Run("fall 4.5")); // 8 a metre past 4 m
            Fight.Take("jump", 30, "jp4"); // grace 2 m: falls up to 4 damage; Light Landing (jp3) on the way: -15%
            TheGame.Run("wait 0.3");

            Assert.Contains("Fell 4.5 m: took 0,", TheGame.Run("fall 4.5")); // 4 * 0.85 is within the grace
            Assert.Contains("Fell 5 m: took 6.8,", TheGame.Run("fall 5")); // 8 less 15% is past it
        }
    }
}
