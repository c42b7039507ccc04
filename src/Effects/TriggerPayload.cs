/*
 * What a trigger grants: a buff, or a flat or percentage restore.
 */
namespace Seldenor.Effects
{
    internal enum TriggerPayload
    {
        Buff,
        Health,
        Stamina,
        Eitr,
        HealthPct,
        StaminaPct,
        EitrPct
    }
}
