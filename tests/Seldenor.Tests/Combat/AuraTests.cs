using System.Linq;
using Seldenor.Auras;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Combat
{
    [CleanGame]
    public class AuraTests
    {
        [Fact]
        public void GuardAuraIsBroadcastAndOnlyAPlayerInRangeAddsTo()
        {
            Player me = TheGame.Player;
            TheGame.Run("spawn Player", "spawn Player");
            var others = Player.GetAllPlayers().Where(p => p != me).ToList();
            Player near = others[others.Count - 2], far = others[others.Count - 1];
            Vector3 nearAt = near.transform.position, farAt = far.transform.position;
            near.transform.position = me.transform.position + new Vector3(0f, 0f, 10f);
            far.transform.position = me.transform.position + new Vector3(0f, 0f, 20f);
            // What their own copies of the mod publish: a Guard aura of 12 each.
            near.GetComponent<ZNetView>().GetZDO().Set(AuraBroadcast.ZdoKey, "d12");
            far.GetComponent<ZNetView>().GetZDO().Set(AuraBroadcast.ZdoKey, "d12");
            try
            {
                Fight.Take("blocking", 100, "bl7"); // Guard aura 5
                TheGame.Run("wait 1");
                Assert.Equal("d5", me.GetComponent<ZNetView>().GetZDO().GetString(AuraBroadcast.ZdoKey));
                Assert.Equal(5f + 12f, AuraReceiver.Of(AuraKind.Guard), 2); // mine and the near one's
                Assert.Equal(2, AuraReceiver.ContributorCount);
                me.SetHealth(me.GetMaxHealth());
                TheGame.Run("spawn Boar", "struck Boar");
                Assert.Equal(me.GetMaxHealth() - 10f * (1f - 0.17f), me.GetHealth(), 2); // Guard 17 takes 17% off the boar's 10

                // The far one walks into range.
                far.transform.position = me.transform.position + new Vector3(0f, 0f, -13f);
                TheGame.Run("wait 1");
                Assert.Equal(5f + 12f + 12f, AuraReceiver.Of(AuraKind.Guard), 2);
            }
            finally
            {
                TheGame.Run("nsg.clear blocking");
                me.SetHealth(me.GetMaxHealth());
                near.GetComponent<ZNetView>().GetZDO().Set(AuraBroadcast.ZdoKey, "");
                far.GetComponent<ZNetView>().GetZDO().Set(AuraBroadcast.ZdoKey, "");
                near.transform.position = nearAt;
                far.transform.position = farAt;
                TheGame.Run("wait 1");
            }
        }
    }
}
