/*
 * Attack styles; Balanced, declared first, is the default value.
 */
namespace Seldenor.Styles
{
    internal enum AttackStyle
    {
        Balanced,
        Wide,
        Narrow
    }
}
