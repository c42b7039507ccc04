/*
 * Checks that the grip read from the player's hands follows what is equipped, and that one hit
 * trains only the grip skill matching that gear. The Item, UnequipAll and Fresh helpers set up the
 * inventory. Fresh invalidates Equipment and Offhand after every gear change, before Grips.Of or
 * GripTraining.OnHit is read. Each test puts the player back bare-handed in its finally block, and
 * the training test also restores the grip skills it overwrote.
 */
using System.Linq;
using Seldenor.Combat;
using Seldenor.Martial;
using Seldenor.Progression;
using Seldenor.Util;
using Xunit;

namespace Seldenor.Tests.NewCode
{
    /// <summary>The grip made of the player's gear (Grips) and the grip skills it trains.</summary>
    [CleanGame]
    public class GearTests
    {
        /// <summary>
        /// Evaluated on every access, so it always follows the player TheGame currently holds.
        /// </summary>
        private static Player P => TheGame.Player;

        /// <summary>The item of that name from the inventory, spawned when missing; equipped if asked.</summary>
        private static ItemDrop.ItemData Item(string name, bool equip = true)
        {
            // LastOrDefault takes the newest matching item. After a spawn, Last finds the copy
            // just added, and it throws if the spawn put none in the inventory, failing the test
            // there.
            var item = P.GetInventory().GetAllItems().LastOrDefault(i => i.m_shared.m_name == name);
            if (item == null)
            {
                TheGame.Run("spawn " + name);
                item = P.GetInventory().GetAllItems().Last(i => i.m_shared.m_name == name);
            }
            // Asserting the equip means a later grip check cannot pass on gear that never went on.
            if (equip) Assert.True(P.EquipItem(item));
            return item;
        }

        private static void UnequipAll()
        {
            // The inventory is copied with ToList first, so unequipping walks a snapshot rather
            // than the live collection.
            foreach (var item in P.GetInventory().GetAllItems().ToList())
                if (item.m_equipped) P.UnequipItem(item, false);
            Fresh();
        }

        private static void Fresh()
        {
            // Both are invalidated together so the next grip read is taken from the gear now
            // equipped.
            Equipment.Invalidate();
            Offhand.Invalidate();
        }

        [Fact]
        public void GripFollowsWhatTheHandsHold()
        {
            TheGame.Run();
            try
            {
                UnequipAll();
                // With nothing in either hand the grip is Empty.
                Assert.Equal(Grip.Empty, Grips.Of(P));

                Item("SwordBronze");
                Fresh();
                Assert.Equal(Grip.OneHand, Grips.Of(P));

                Item("ShieldWood");
                Fresh();
                // Item never unequips, so the sword stays in hand and the shield joins it.
                Assert.Equal(Grip.SwordAndBoard, Grips.Of(P));

                Item("Sledge");
                Fresh();
                Assert.Equal(Grip.TwoHanded, Grips.Of(P));
            }
            finally
            {
                // Runs even when an assert fails, so later tests start with empty hands.
                UnequipAll();
            }
        }

        private static Skills.Skill SkillOf(Skills.SkillType type)
        {
            // First throws when the skill type is missing from the list, so an unregistered grip
            // skill fails the test here.
            return P.GetSkills().GetSkillList().First(s => s.m_info.m_skill == type);
        }

        [Fact]
        public void GripTrainingRaisesTheSkillOfTheGripTheHitWasDealtWith()
        {
            TheGame.Run();
            Assert.True(CustomSkills.Registered);
            Skills.SkillType[] grips = { CustomSkills.OneHand, CustomSkills.SwordAndBoard, CustomSkills.TwoHanded };
            // Each grip skill's level and accumulator are saved so the finally block can restore
            // them.
            var saved = grips.Select(t => { var s = SkillOf(t); return (s.m_level, s.m_accumulator); }).ToArray();
            try
            {
                // Returns the accumulators in the order of grips (OneHand, SwordAndBoard,
                // TwoHanded) after one slash hit dealt with only the named items in hand.
                float[] Progress(string[] hands, float damage)
                {
                    UnequipAll();
                    foreach (string hand in hands) Item(hand);
                    Fresh();
                    // Every run starts each grip skill at level 50 with an empty accumulator, so
                    // the results differ only by grip and damage.
                    foreach (var t in grips) { SkillOf(t).m_level = 50f; SkillOf(t).m_accumulator = 0f; }
                    var hit = new HitData();
                    hit.m_damage.m_slash = damage;
                    GripTraining.OnHit(P, hit);
                    return grips.Select(t => SkillOf(t).m_accumulator).ToArray();
                }

                float[] oneHand = Progress(new[] { "SwordBronze" }, 20f);
                Assert.True(oneHand[0] > 0f);
                Assert.Equal(0f, oneHand[1]);
                Assert.Equal(0f, oneHand[2]);

                float[] board = Progress(new[] { "SwordBronze", "ShieldWood" }, 20f);
                // The expected array is built from board's own middle value, so the assert proves
                // that the other two entries are zero.
                Assert.Equal(new[] { 0f, board[1], 0f }, board);
                Assert.True(board[1] > 0f);

                float[] twoHanded = Progress(new[] { "Sledge" }, 20f);
                Assert.Equal(new[] { 0f, 0f, twoHanded[2] }, twoHanded);
                Assert.True(twoHanded[2] > 0f);

                // Bare hands give the Empty grip, and that trains none of the three skills.
                Assert.Equal(new[] { 0f, 0f, 0f }, Progress(new string[0], 20f));

                // 3% of the damage, held between 0.05 and 1.
                float full = Progress(new[] { "SwordBronze" }, 1000f)[0];
                // 0.1 damage at 3% is 0.003, below the floor, so the gain is held at 0.05.
                float tiny = Progress(new[] { "SwordBronze" }, 0.1f)[0];
                // 20 damage at 3% is 0.6, and 1000 at 3% is 30, held at 1, so the ratio is 0.6.
                // Comparing ratios cancels any scale the skill applies, since both runs start at
                // level 50.
                Assert.Equal(0.6f, oneHand[0] / full, 3);
                // The floored 0.05 over the capped 1 gives 0.05.
                Assert.Equal(0.05f, tiny / full, 3);
            }
            finally
            {
                // Restored one by one from saved, so the grip skills end as they were before the
                // test.
                for (int i = 0; i < grips.Length; i++)
                {
                    SkillOf(grips[i]).m_level = saved[i].m_level;
                    SkillOf(grips[i]).m_accumulator = saved[i].m_accumulator;
                }
                UnequipAll();
            }
        }
    }
}
