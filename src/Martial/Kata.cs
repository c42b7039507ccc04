/*
 * A kata is a named chain of beats: the arts of KataLibrary and the active abilities of
 * AbilityLibrary are both written as one. Each KataStep holds what one press does; MartialStrike
 * applies it and KataRunner decides which step a press gets.
 */
using System.Collections.Generic;

namespace Seldenor.Martial
{
    /// <summary>
    /// A chain of beats for one grip. An empty RequiresPerk means the kata is free.
    /// </summary>
    internal sealed class Kata
    {
        internal string Id;
        internal string Name;
        internal string RequiresPerk;
        internal float Cooldown;
        internal Grip Grip;
        internal string Blurb;

        /// <summary>Run in list order, one per press.</summary>
        internal readonly List<KataStep> Steps = new List<KataStep>();

        internal int Length { get { return Steps.Count; } }
    }

    /// <summary>
    /// One beat. Damage multiplies the held weapon's damage; Lunge is metres carried forward over
    /// Window seconds, and Window is also how long the next beat may follow. Radius 0 hits the one
    /// enemy in front within Range; a positive Radius hits every enemy around the player.
    /// </summary>
    internal sealed class KataStep
    {
        internal string Name;
        internal StepKind Kind;
        /// <summary>Item prefab names (a "_secondary" suffix for the secondary attack) or literal
        /// triggers, tried in order; the first one AnimationVocabulary knows is played.</summary>
        internal string[] Animations;
        internal float Damage;
        internal float Stamina;
        internal float Lunge;
        internal float Window;
        internal float Stagger = 1f;
        internal float Range = 2.4f;
        internal float Radius;
        internal float Fear;

        /// <summary>One line for nsg.martial all, with the animation this install would play.</summary>
        internal string Describe()
        {
            string text = $"{Name} ({Kind}) dmg x{Damage:0.##}, {Stamina:0} stamina, stagger x{Stagger:0.##}";
            if (Lunge > 0f) text += $", lunge {Lunge:0.#}m";
            if (Window > 0f) text += $", window {Window:0.##}s";
            text += Radius > 0f ? $", radius {Radius:0.#}m" : $", range {Range:0.#}m";
            if (Fear > 0f) text += $", fear {Fear:0.#}";
            string anim = AnimationVocabulary.Resolve(Animations);
            return text + ", anim " + (anim ?? "none");
        }
    }
}
