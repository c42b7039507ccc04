using System.Collections.Generic;
using System.Linq;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Creatures;
using Seldenor.Effects;
using Seldenor.UI;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.NewCode
{
    /// <summary>Favourite trees and shedding pursuers (Awareness).</summary>
    [CleanGame]
    public class PlayerSystemsTests
    {
        [Fact]
        public void FavouritesToggleInAndOutAndAreKeptInTheSetting()
        {
            TheGame.Run();
            string saved = ModConfig.FavouriteTrees.Value;
            try
            {
                ModConfig.FavouriteTrees.Value = "";
                Assert.Empty(Favourites.All);

                Favourites.Toggle("swords");
                Favourites.Toggle("axes");
                Assert.Equal(new[] { "swords", "axes" }, Favourites.All);
                Assert.Equal("swords,axes", ModConfig.FavouriteTrees.Value);

                Favourites.Toggle("swords");
                Assert.Equal(new[] { "axes" }, Favourites.All);
                Assert.Equal("axes", ModConfig.FavouriteTrees.Value);

                Favourites.Toggle("");
                Assert.Equal("axes", ModConfig.FavouriteTrees.Value);

                ModConfig.FavouriteTrees.Value = " bows, ,bows,axes ";
                Assert.Equal(new[] { "bows", "axes" }, Favourites.All);
            }
            finally
            {
                ModConfig.FavouriteTrees.Value = saved;
            }
        }

        private static (GameObject go, MonsterAI ai) Pursuer(Vector3 at)
        {
            TheGame.Run("spawn Wolf");
            Character wolf = Character.GetAllCharacters().Last(c => c.name == "Wolf");
            wolf.transform.position = at;
            MonsterAI ai = wolf.GetComponent<MonsterAI>();
            ai.SetTarget(TheGame.Player);
            return (wolf.gameObject, ai);
        }

        private static int FarPursuers(Player p, float metres)
        {
            return Character.GetAllCharacters().Count(c => c != null && c != p && !c.IsPlayer()
                && c.GetComponent<MonsterAI>()?.GetTargetCreature() == p
                && Vector3.Distance(p.transform.position, c.transform.position) > metres);
        }

        [Fact]
        public void PursuerBeyondTheShedDistanceLosesThePlayer()
        {
            TheGame.Run();
            Player p = TheGame.Player;
            Assert.True(Awareness.Available);
            PerkState state = PerkState.Current;
            bool had = state.Allocated.TryGetValue("ua8", out int oldRank);
            // ua8 rank 1: pursuers beyond 20 m lose the player.
            Assert.Contains(Seldenor.Data.PerkDatabase.Node("ua8").Effects, e => e.Kind == EffectKind.AggroShedMetres);
            var spawned = new List<GameObject>();
            try
            {
                Vector3 here = p.transform.position;
                var near = Pursuer(here + new Vector3(15f, 0f, 0f));
                var far = Pursuer(here + new Vector3(30f, 0f, 0f));
                spawned.Add(near.go);
                spawned.Add(far.go);

                // Without the perk nobody is shed.
                state.Allocated.Remove("ua8");
                TheGame.Run("wait 2.5");
                Assert.Same(p, far.ai.GetTargetCreature());

                state.Allocated["ua8"] = 1;
                int shed = Awareness.Shed;
                int expected = FarPursuers(p, 20f);
                TheGame.Run("wait 2.5");
                Assert.Null(far.ai.GetTargetCreature());
                Assert.Same(p, near.ai.GetTargetCreature());
                Assert.Equal(shed + expected, Awareness.Shed);
                Assert.True(Awareness.Available);
            }
            finally
            {
                if (had) state.Allocated["ua8"] = oldRank; else state.Allocated.Remove("ua8");
                EffectAggregator.Rebuild(state, p);
                foreach (GameObject go in spawned) Object.Destroy(go);
            }
        }
    }
}
