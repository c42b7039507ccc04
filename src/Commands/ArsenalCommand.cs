/*
 * Prints a console report of the weapon pieces in Content.ArsenalLibrary, with one row per
 * definition. When safe mode is active it prints only SafeMode's reasons and stops. Otherwise each
 * row takes the first status that applies: NO with the missing donor name when
 * Content.Arsenal.RefusedKeys holds the piece's key, not built yet when PrefabForge lacks the
 * piece's Name, and otherwise ok with its source and what Trains reports. A closing line gives the
 * ClownBoots state and how many creatures the squeak drew this session.
 */
namespace Seldenor.Commands
{
    using Jotunn.Entities;

    /// <summary>
    /// <c>nsg.arsenal</c> &#8212; what the weapons sleeve built, and what each piece was
    /// cloned from. Read it before ever judging a damage number.
    /// </summary>
    internal sealed class ArsenalCommand : ConsoleCommand
    {
        public override string Name => "nsg.arsenal";
        public override string Help => "The cooking arsenal: what was built, and what each piece was cloned from.";

        public override void Run(string[] args)
        {
            Output.Print("--- Seldenor arsenal ---");

            // Safe mode ends the report here, so no build counts or rows are read while it is
            // active.
            if (Safety.SafeMode.Active)
            {
                Output.Print("  SAFE MODE - nothing was made. Reasons:");
                foreach (string why in Safety.SafeMode.Why)
                {
                    Output.Print("    " + why);
                }
                return;
            }

            Output.Print("  " + Content.Arsenal.BuiltCount + " of " + Content.ArsenalLibrary.All.Count + " piece(s) built.");

            foreach (Content.ArsenalDef def in Content.ArsenalLibrary.All)
            {
                string missing;
                // Refusals are checked before the PrefabForge lookup, so a piece whose donor is
                // missing reads NO rather than merely not built.
                if (Content.Arsenal.RefusedKeys.TryGetValue(def.Key, out missing))
                {
                    Output.Print(string.Format("  {0,-22} NO    needs a prefab named ", def.Display)
                        + "'" + missing + "', which this install does not have");
                    continue;
                }

                // The built test uses the definition's Name, while the refusal test above uses its
                // Key.
                if (!Content.PrefabForge.Has(def.Name))
                {
                    Output.Print(string.Format("  {0,-22} -     not built yet - run this in a world", def.Display));
                    continue;
                }

                Output.Print(string.Format("  {0,-22} ok    from {1}, {2}", def.Display, def.Source, Trains(def)));
            }

            Output.Print("  boots      " + (Content.ClownBoots.Available
                ? Content.ClownBoots.Drawn + " creature(s) drawn by the squeak this session"
                : "OFF - MonsterAI moved; they are still armour and still help allies"));

            Output.Print("  The donor names above are Unity assets and are the one part of this nothing offline can check. A 'NO' is one config line.");
        }

        private static string Trains(Content.ArsenalDef def)
        {
            // Negating the greater-than tests also treats NaN as no damage, so a piece counts as
            // worn only when none of blunt, slash or pierce is positive. For example, all three at
            // 0 gives "worn, not swung".
            if (!(def.Blunt > 0f) && !(def.Slash > 0f) && !(def.Pierce > 0f))
            {
                return "worn, not swung";
            }
            // Any positive damage type makes it a swung piece, and IsEdible only chooses which
            // reason is shown.
            return def.IsEdible ? "trains Cooking (it is food)" : "trains Cooking (name is on the utensil list)";
        }
    }
}
