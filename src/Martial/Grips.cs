/*
 * Reads the player's grip from what the hands hold: nothing, a two-handed weapon, a one-handed
 * weapon with a shield, two one-handed weapons, or one one-handed weapon.
 */
using Seldenor.Combat;
using Seldenor.Util;

namespace Seldenor.Martial
{
    internal static class Grips
    {
        internal static Grip Of(Player player)
        {
            if (player == null || Equipment.IsEmptyHanded(player)) return Grip.Empty;
            if (Equipment.IsTwoHanded(player)) return Grip.TwoHanded;
            if (Equipment.HasShield(player)) return Grip.SwordAndBoard;
            // The off hand is read after the shield, so a shield never counts as a second weapon.
            if (Offhand.IsDualWielding(player)) return Grip.DualWield;
            return Grip.OneHand;
        }

        internal static string Describe(Grip grip)
        {
            switch (grip)
            {
                case Grip.OneHand:       return "one hand";
                case Grip.SwordAndBoard: return "sword and board";
                case Grip.TwoHanded:     return "two-handed";
                case Grip.DualWield:     return "dual wield";
                default:                 return "empty hands";
            }
        }
    }
}
