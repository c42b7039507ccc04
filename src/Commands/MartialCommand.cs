/*
 * Prints the player's grip, the kata currently running and the size of the animation vocabulary.
 * It then lists each art, marking the ones matching the player's grip, and each ability with its
 * cooldown and whether it is selected. The argument "all" also prints every step of each art.
 */
using Jotunn.Entities;
using UnityEngine;
using Seldenor.Martial;
using Seldenor.Util;
namespace Seldenor.Commands
{
    internal sealed class MartialCommand : ConsoleCommand
    {
        public override string Name => "nsg.martial";
        public override string Help => "Your grip, your current art, and the animation vocabulary this install has.";

        public override void Run(string[] args)
        {
            Output.Print("--- martial arts ---");
            Player player = Player.m_localPlayer;
            // Grip, selection and the markers all depend on the character, so nothing is printed
            // without one.
            if (player == null) { Output.Print("  No character loaded."); return; }

            // The grip is read once, and each art is then compared against it.
            Grip grip = Grips.Of(player);
            Output.Print($"  grip        {Grips.Describe(grip)}");
            Output.Print($"  running     {KataRunner.Describe()}");

            // The vocabulary is the whole question for this feature: an art is
            // only as real as the animations underneath it.
            Output.Print($"  vocabulary  {AnimationVocabulary.KnownTriggers.Length} literal trigger(s), "
                       + $"{AnimationVocabulary.HarvestedCount} harvested from items");
            if (AnimationVocabulary.HarvestedCount == 0)
                Output.Print("  NOTE: nothing harvested - the item database had not loaded when this ran. "
                           + "Every beat will fall back to a literal trigger.");

            Output.Print("  arts:");
            foreach (Kata kata in KataLibrary.All)
            {
                // Enum equality; several arts can share a grip, so more than one line can be
                // marked.
                string mine = kata.Grip == grip ? " <- yours" : string.Empty;
                Output.Print($"    {kata.Name} ({Grips.Describe(kata.Grip)}, {kata.Length} beats, {(string.IsNullOrEmpty(kata.RequiresPerk) ? "free" : "needs " + kata.RequiresPerk)}){mine}");

                // Case-insensitive, so "ALL" works too.
                if (args != null && args.Length >= 1 && args[0].Equals("all", System.StringComparison.OrdinalIgnoreCase))
                    foreach (KataStep step in kata.Steps) Output.Print("        " + step.Describe());
            }

            Output.Print("  abilities:");
            // Matched by reference, so only that exact ability object is marked as selected.
            Kata selected = AbilityInput.Selected(player);
            foreach (Kata ability in AbilityLibrary.All)
            {
                // The countdown appears only while the cooldown is above zero.
                float remaining = AbilityInput.Remaining(ability);
                Output.Print($"    {ability.Name} ({ability.RequiresPerk}, {ability.Cooldown:0}s cd"
                           + (remaining > 0f ? $", {remaining:0.0}s left" : string.Empty)
                           + (ReferenceEquals(ability, selected) ? ") <- selected" : ")"));
            }
            Output.Print("  nsg.martial all to see every beat.");
        }
    }
}
