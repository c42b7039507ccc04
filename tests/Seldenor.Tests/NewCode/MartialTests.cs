using System.Linq;
using Seldenor.Martial;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.NewCode
{
    /// <summary>KataRunner stepping a kata, and the animation names AnimationVocabulary resolves.</summary>
    [CleanGame]
    public class MartialTests
    {
        private static Kata MakeKata(string id, int beats, float stamina = 0f)
        {
            var kata = new Kata { Id = id, Name = "Kata " + id, Grip = Grip.Empty };
            for (int i = 1; i <= beats; i++)
                kata.Steps.Add(new KataStep { Name = id + " beat " + i, Kind = StepKind.Strike, Stamina = stamina, Window = 0.5f });
            return kata;
        }

        private static void LetAnyKataLapse()
        {
            if (KataRunner.Active != null) TheGame.Run("wait 2");
            Assert.Null(KataRunner.Active);
        }

        [Fact]
        public void KataStepsThroughItsBeatsAndTheLastBeatEndsIt()
        {
            TheGame.Run();
            Player p = TheGame.Player;
            Kata kata = MakeKata("zz_steps", 3);
            try
            {
                LetAnyKataLapse();
                Assert.Same(kata.Steps[0], KataRunner.Advance(p, kata));
                Assert.Same(kata, KataRunner.Active);

                TheGame.Run("wait 0.5");
                Assert.Same(kata.Steps[1], KataRunner.Advance(p, kata));
                Assert.Same(kata, KataRunner.Active);

                Assert.Same(kata.Steps[2], KataRunner.Advance(p, kata));
                Assert.Null(KataRunner.Active);

                // Finished: the next press starts it again.
                Assert.Same(kata.Steps[0], KataRunner.Advance(p, kata));

                // Another kata pressed mid-chain starts at its own first beat.
                Kata other = MakeKata("zz_other", 2);
                Assert.Same(other.Steps[0], KataRunner.Advance(p, other));
                Assert.Same(other, KataRunner.Active);
                Assert.Same(kata.Steps[0], KataRunner.Advance(p, kata));
            }
            finally
            {
                LetAnyKataLapse();
            }
        }

        [Fact]
        public void KataWhoseWindowRunsOutStartsOver()
        {
            TheGame.Run();
            Player p = TheGame.Player;
            Kata kata = MakeKata("zz_lapse", 3);
            try
            {
                LetAnyKataLapse();
                Assert.Same(kata.Steps[0], KataRunner.Advance(p, kata));
                TheGame.Run("wait 1.5");
                Assert.Null(KataRunner.Active);
                Assert.Same(kata.Steps[0], KataRunner.Advance(p, kata));
                Assert.Same(kata, KataRunner.Active);
            }
            finally
            {
                LetAnyKataLapse();
            }
        }

        [Fact]
        public void KataBeatWithoutTheStaminaForItIsRefused()
        {
            TheGame.Run();
            Player p = TheGame.Player;
            Kata kata = MakeKata("zz_tired", 2, 1e6f);
            try
            {
                LetAnyKataLapse();
                Assert.Null(KataRunner.Advance(p, kata));
                Assert.Null(KataRunner.Active);
                Assert.Null(KataRunner.Advance(p, MakeKata("zz_empty", 0)));
                Assert.Null(KataRunner.Advance(null, MakeKata("zz_nobody", 2)));
            }
            finally
            {
                LetAnyKataLapse();
            }
        }

        [Fact]
        public void AnimationVocabularyResolvesItemAnimationsHarvestedNamesAndLiteralTriggers()
        {
            TheGame.Run();
            ObjectDB db = ObjectDB.instance;
            ItemDrop.ItemData.SharedData sword = db.GetItemPrefab("SwordBronze").GetComponent<ItemDrop>().m_itemData.m_shared;
            string oldSecondary = sword.m_secondaryAttack.m_attackAnimation;
            try
            {
                sword.m_secondaryAttack.m_attackAnimation = "zz_sword_secondary";
                AnimationVocabulary.Harvest(db);

                int expected = db.m_items
                    .Select(go => go.GetComponent<ItemDrop>()?.m_itemData?.m_shared)
                    .Where(s => s != null)
                    .SelectMany(s => new[] { s.m_attack.m_attackAnimation, s.m_secondaryAttack.m_attackAnimation })
                    .Where(a => !string.IsNullOrEmpty(a))
                    .Distinct(System.StringComparer.OrdinalIgnoreCase)
                    .Count();
                Assert.Equal(expected, AnimationVocabulary.HarvestedCount);

                Assert.Equal("swing_longsword", AnimationVocabulary.Resolve(new[] { "swordbronze" }));
                Assert.Equal("zz_sword_secondary", AnimationVocabulary.Resolve(new[] { "SwordBronze_secondary" }));
                Assert.Equal("battleaxe_attack", AnimationVocabulary.Resolve(new[] { "battleaxe_attack" }));
                Assert.Equal("dodge", AnimationVocabulary.Resolve(new[] { "no_such_item", "dodge", "SwordBronze" }));
                Assert.Equal("swing_sledge", AnimationVocabulary.Resolve(new[] { "", "no_such_item", "Sledge", "dodge" }));
                Assert.Null(AnimationVocabulary.Resolve(new[] { "no_such_item" }));
                Assert.Null(AnimationVocabulary.Resolve(null));
            }
            finally
            {
                sword.m_secondaryAttack.m_attackAnimation = oldSecondary;
                AnimationVocabulary.Harvest(db);
            }
            Assert.Null(AnimationVocabulary.Resolve(new[] { "SwordBronze_secondary" }));
        }
    }
}
