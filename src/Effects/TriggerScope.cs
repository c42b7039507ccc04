/*
 * Three trigger scopes; Running is the zero default.
 */
namespace Seldenor.Effects
{
    internal enum TriggerScope
    {
        Running,
        String,
        Target
    }
}
