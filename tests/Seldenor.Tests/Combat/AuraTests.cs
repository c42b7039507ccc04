using System.Linq;
using Seldenor.Auras;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Combat
{
    [CleanGame]
    public class AuraTests
    {
        /// <summary>What a blow of 10 leaves the local player at, from full health.</summary>
        private static float AfterABlow()
        {
            Player me = TheGame.Player;
            me.SetHealth(me.GetMaxHealth());
            TheGame.Run("spawn Boar", "struck Boar"); // a boar's blow is 10
            return me.GetMaxHealth() - me.GetHealth();
        }

        [Fact]
        public void Job47_another_players_guard_aura_from_their_own_perks_covers_the_local_player_near_not_far()
        {
            Player me = TheGame.Player;
            TheGame.Run("spawn Player");
            Player other = Player.GetAllPlayers().Last();
            string name = other.name;
            other.transform.position = me.transform.position + new Vector3(0f, 0f, Auras.Auras.Radius - 4f);

            // On their own client they take Shield Wall (Guard aura 5), and their mod publishes it; mine stays untouched.
            string bought = TheGame.Run("as " + name + " nsg.sethw blocking 100", "as " + name + " nsg.buy bl1", "as " + name + " nsg.buy bl2",
                "as " + name + " nsg.buy bl4", "as " + name + " nsg.buy bl5", "as " + name + " nsg.buy bl7", "as " + name + " wait 1");
            Assert.Contains(name + "> Shield Wall rank 1: Guard aura +5", bought);
            Assert.DoesNotContain("(1/", TheGame.Run("nsg.tree blocking"));

            // Near, a blow takes 5% less; out of reach, all of it.
            TheGame.Run("wait 1");
            Assert.Equal(10f * (1f - 0.05f), AfterABlow(), 2);
            other.transform.position = me.transform.position + new Vector3(0f, 0f, Auras.Auras.Radius + 4f);
            TheGame.Run("wait 1");
            Assert.Equal(10f, AfterABlow(), 2);

            // Back in reach, with a Shield Wall of my own: the two add.
            other.transform.position = me.transform.position + new Vector3(0f, 0f, 4f - Auras.Auras.Radius);
            Fight.Take("blocking", 100, "bl7");
            TheGame.Run("wait 1");
            Assert.Equal(10f * (1f - 0.10f), AfterABlow(), 2);
        }
    }
}
