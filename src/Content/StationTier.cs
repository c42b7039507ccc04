/*
 * Station tiers declared Stone, Bronze, Iron and NordicSteel, numbered 0 to 3.
 */
namespace Seldenor.Content
{
    internal enum StationTier
    {
        Stone,
        Bronze,
        Iron,
        NordicSteel
    }
}
