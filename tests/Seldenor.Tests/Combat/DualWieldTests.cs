/*
 * Checks that once the dual-wield perk is held, equipping a one-handed weapon also equips the
 * heaviest other one-handed weapon in the inventory as the off hand, and that a hit gains a share
 * of that weapon's damage. The test takes a perkless sword hit as the baseline. It then buys dw1,
 * re-equips the sword and confirms which item Offhand reports. Finally it forces the cadence to 1
 * and compares a second hit. The cadence setting is shared config, so the finally block puts back
 * its saved value and clears the tree.
 */
using System.Linq;
using Seldenor.Combat;
using Seldenor.Config;
using Xunit;

namespace Seldenor.Tests.Combat
{
    [CleanGame]
    public class DualWieldTests
    {
        [Fact]
        public void Job43_OneHandedWeaponFillsTheEmptyOffHandAndItStrikesForItsShare()
        {
            Fight.Clean();
            TheGame.Run("nsg.clear dualwield", "spawn Troll");
            Fight.EmptyHands();
            Fight.Give("KnifeCopper", equip: false);
            var sword = Fight.Give("SwordBronze");
            // Before the perk, the knife sits in the inventory unequipped and equipping the sword
            // leaves it there.
            Assert.Null(TheGame.Player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_equipped && i != sword)); // no perk, no off hand
            float plain = Fight.Hit("Troll", Skills.SkillType.Swords);

            int cadence = ModConfig.DualWieldCadence.Value;
            try
            {
                Fight.Take("dualwield", 10, "dw1");
                // The hands are emptied so that equipping the sword below is a fresh equip, which
                // is when the off hand is filled.
                Fight.EmptyHands();
                // The heaviest other one-handed weapon (the first of equal weight) goes to the off hand.
                var expected = TheGame.Player.GetInventory().GetAllItems()
                    .Where(i => i != sword && i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon)
                    .Aggregate((best, i) => i.GetWeight(i.m_stack) > best.GetWeight(best.m_stack) ? i : best);
                Assert.True(TheGame.Player.EquipItem(sword));
                Assert.True(expected.m_equipped);
                Offhand.Invalidate();
                Assert.Same(expected, Offhand.ItemOf(TheGame.Player));

                // With a cadence of 1, every swing carries the second beat, so one hit measures
                // the full off-hand addition.
                ModConfig.DualWieldCadence.Value = 1; // every swing also lands the second beat
                float dual = Fight.Hit("Troll", Skills.SkillType.Swords);
                float offTotal = expected.GetDamage(expected.m_quality, 1f).GetTotalDamage();
                // 5% per rank of dw1, and the second beat at max(0.15, 2.5 x share).
                Assert.Equal(plain + offTotal * (0.05f + 0.15f), dual, 2);
            }
            finally
            {
                // This restores the config value read before the try, so later tests see the
                // cadence they expect.
                ModConfig.DualWieldCadence.Value = cadence;
                Fight.EmptyHands();
                TheGame.Run("nsg.clear dualwield");
            }
        }
    }
}
