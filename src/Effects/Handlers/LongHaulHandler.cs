using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Util;
using Jotunn.Utils;
using UnityEngine;

namespace Seldenor.Effects.Handlers
{
    /// <summary>
    /// AX-5 The Long Haul: while the perk is active, axes are spared
    /// durability while chopping. This handler only raises the flag.
    /// </summary>
    internal sealed class LongHaulHandler : PerkHandler
    {
        internal override string NodeId => "ax5";

        internal static bool SparesAxeDurability { get; private set; }

        internal override void OnActivate(int rank)
        {
            SparesAxeDurability = true;
            Log.Debug("The Long Haul active: axes spared durability while chopping.");
        }

        internal override void OnDeactivate()
        {
            SparesAxeDurability = false;
        }
    }
}
