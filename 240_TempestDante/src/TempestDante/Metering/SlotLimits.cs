namespace TempestDante.Metering
{
    /// <summary>
    /// Defines slot attributes.
    /// </summary>
    internal static class SlotLimits
    {
        /// <summary>
        /// The lowest slot in the addon's space.
        /// </summary>
        public const int MinSlot = 0;
        /// <summary>
        /// The highest slot in the addon's space.
        /// </summary>
        public const int MaxSlot = 8191;
        /// <summary>
        /// A helper to fetch the lowest usable slot in the addon's space.
        /// </summary>
        public static int FirstSlot() => MinSlot + 1;
        /// <summary>
        /// Tests whether a slot is in the range
        /// that this addon can handle.
        /// </summary>
        public static bool IsInRange(this int slot) => slot != MinSlot && slot <= MaxSlot;
    }
}
