namespace Seldenor.Core
{
    /// <summary>
    /// Events for the perk system, so interested parts subscribe rather than
    /// being called directly.
    /// </summary>
    internal static class PerkEvents
    {
        internal static void RaiseAllocationChanged()
        {
            System.Action handlers = AllocationChanged;
            if (handlers != null)
            {
                handlers();
            }
        }

        /// <summary>
        /// Raised when the allocation of points changes.
        /// </summary>
        internal static event System.Action AllocationChanged;
    }
}
