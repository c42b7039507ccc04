/*
 * Names the states an effect can be conditioned on: gear and grip, health, stamina and eitr
 * thresholds, movement, weather and shelter, time of day, company nearby, recent actions and power
 * status. Always, declared first, is the zero default. Values follow declaration order, so
 * inserting a member shifts every later value.
 */
namespace Seldenor.Effects
{
    internal enum ConditionKind
    {
        Always,
        Unarmored,
        Armored,
        EmptyHanded,
        FullArmorSet,
        ShieldEquipped,
        NoShield,
        TorchEquipped,
        TwoHanded,
        OneHanded,
        DualWielding,
        OffhandFull,
        TrinketEquipped,
        HealthBelow,
        HealthAbove,
        FullHealth,
        StaminaBelow,
        StaminaAbove,
        EitrBelow,
        EitrAbove,
        StandingStill,
        Running,
        Crouching,
        Swimming,
        Airborne,
        Blocking,
        Sheltered,
        Wet,
        Cold,
        Rested,
        Burning,
        Encumbered,
        CarryOver,
        CarryUnder,
        Night,
        Day,
        HasStatusEffect,
        Intoxicated,
        EnemiesNearby,
        AlliesNearby,
        Alone,
        RecentlyKilled,
        RecentlyDamaged,
        RecentlyParried,
        RecentlyBlocked,
        RecentlyDodged,
        RecentlyBuilt,
        RecentlyCrafted,
        RecentlyBrewed,
        PowerActive,
        PowerReady
    }
}
