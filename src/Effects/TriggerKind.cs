/*
 * Events that can set off a triggered effect, ranging from combat through gathering, crafting and
 * taming; None is the zero default.
 */
namespace Seldenor.Effects
{
    internal enum TriggerKind
    {
        None,
        Hit,
        Kill,
        Backstab,
        Stagger,
        TookDamage,
        Blocked,
        Parried,
        Dodged,
        Jumped,
        TreeFelled,
        VeinMined,
        Harvested,
        Crafted,
        Built,
        PowerUsed,
        Brewed,
        Drank,
        Tamed,
        Bred,
        TargetStaggered
    }
}
