using System;

namespace Seldenor.Effects.Handlers;

/// <summary>
/// What bleeding did, with who did it attached.
///
/// Subscribe and leave. This class holds no reference to you.
/// </summary>
internal static class BleedLedger
{
    /// <param name="source">
    /// Whoever caused the bleeding. May be null; the listener must not assume
    /// otherwise.
    /// </param>
    /// <param name="amount">What the tick just did.</param>
    internal static event Action<Character, float> BleedTicked;

    internal static void Report(Character source, float amount)
    {
        BleedTicked?.Invoke(source, amount);
    }
}
