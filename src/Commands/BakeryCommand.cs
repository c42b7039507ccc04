/*
 * Walks the bakery test in three numbered stages and prints yes or NO for each check, so the first
 * NO points at the stage that broke. It stops early when the BakeryEnabled entry is missing or
 * false, or when safe mode is active. Stage one looks up the configured clone sources in ZNetScene
 * and ObjectDB. Stage two looks for the nsg_bakery_counter and nsg_raspberry_pie prefabs. Stage
 * three checks the Hammer's build piece table and the recipe list. The closing verdict rests only
 * on both prefabs resolving in ZNetScene.
 */
namespace Seldenor.Commands
{
    using Jotunn.Entities;
    using UnityEngine;

    /// <summary>
    /// <c>nsg.bakery</c> &#8212; lists what the bakery test created, resolves it, and says
    /// plainly whether the counter can be built and the pie crafted.
    /// </summary>
    /// <remarks>
    /// Read this before testing in game. If it shows the prefabs missing, nothing in the
    /// world would work either, and going looking for a bug in the crafting menu would be
    /// wasted motion.
    /// </remarks>
    internal sealed class BakeryCommand : ConsoleCommand
    {
        public override string Name => "nsg.bakery";
        public override string Help => "Prefab test readout: did the counter and the pie get made, registered and listed.";

        public override void Run(string[] args)
        {
            Output.Print("--- Seldenor bakery test ---");

            // A null entry is reported as OFF, the same as an explicit false.
            if (Config.ModConfig.BakeryEnabled == null || !Config.ModConfig.BakeryEnabled.Value)
            {
                Output.Print("  OFF. Set Content.Bakery = true and restart.");
                return;
            }

            if (Safety.SafeMode.Active)
            {
                Output.Print("  SAFE MODE - nothing was registered. Reasons:");
                foreach (string why in Safety.SafeMode.Why)
                {
                    Output.Print("    " + why);
                }
                return;
            }

            // Either instance can be null, and every lookup below checks for that and prints NO
            // instead of throwing.
            ZNetScene scene = ZNetScene.instance;
            ObjectDB db = ObjectDB.instance;

            Output.Print("  1. clone sources");
            // The label and the lookup read the same config entry, so the name shown is the one
            // that was searched for.
            Output.Print("     counter from '" + (Config.ModConfig.BakeryCounterSource?.Value ?? "?") + "'   "
                + Found(scene != null && scene.GetPrefab(Config.ModConfig.BakeryCounterSource?.Value ?? "") != null));
            Output.Print("     pie from     '" + (Config.ModConfig.BakeryPieSource?.Value ?? "?") + "'   "
                + Found(db != null && db.GetItemPrefab(Config.ModConfig.BakeryPieSource?.Value ?? "") != null));

            Output.Print("  2. registration");
            // Both prefabs are looked up in ZNetScene, and the pie object fetched here is the one
            // the recipe scan compares against.
            GameObject counter = scene == null ? null : scene.GetPrefab(Content.Bakery.CounterName);
            GameObject pie = scene == null ? null : scene.GetPrefab(Content.Bakery.PieName);
            Output.Print("     ZNetScene knows nsg_bakery_counter   " + Found(counter != null));
            Output.Print("     ZNetScene knows nsg_raspberry_pie    " + Found(pie != null));
            Output.Print("     ObjectDB knows  nsg_raspberry_pie    "
                + Found(db != null && db.GetItemPrefab(Content.Bakery.PieName) != null));

            Output.Print("  3. reachable");
            GameObject hammer = db == null ? null : db.GetItemPrefab(Content.PrefabForge.Hammer);
            ItemDrop drop = hammer == null ? null : hammer.GetComponent<ItemDrop>();
            // Any null link in the chain Hammer, ItemDrop, item data, shared data leaves table
            // null, and the hammer line then prints NO.
            PieceTable table = drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null
                ? null
                : drop.m_itemData.m_shared.m_buildPieces;
            // List.Contains compares the counter object itself, not its name, so the registered
            // counter must be the exact entry in m_pieces.
            Output.Print("     on the hammer                " + Found(table != null && counter != null && table.m_pieces.Contains(counter)));

            System.Collections.Generic.List<Recipe> recipes = db == null ? null : db.m_recipes;
            bool craftable = false;
            if (recipes != null)
            {
                foreach (Recipe recipe in recipes)
                {
                    // A recipe counts only if its output item's GameObject is the same object as
                    // the pie prefab fetched from ZNetScene above.
                    if (recipe != null && recipe.m_item != null && recipe.m_item.gameObject == pie)
                    {
                        craftable = true;
                    }
                }
            }
            Output.Print("     recipe in the database       " + Found(craftable));

            // The verdict looks only at the two ZNetScene lookups, so the hammer and recipe lines
            // can still say NO while this reports success.
            if (counter != null && pie != null)
            {
                Output.Print("  Prefab creation works. Build the counter, stand at it, craft a pie.");
            }
            else
            {
                Output.Print("  Prefab creation did NOT work. The first line above that says no is why.");
            }
        }

        private static string Found(bool ok)
        {
            return ok ? "yes" : "NO";
        }
    }
}
