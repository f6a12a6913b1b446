namespace TempestDante.Metering
{
    /// <summary>
    /// Provides helpers for meter slots.
    /// </summary>
    internal static class MeterSlotHelper
    {
        /// <summary>
        /// Represents the slot number that is never valid.
        /// </summary>
        public const int InvalidSlot = 0;

        /// <summary>
        /// Represents the last meter slot number we can use.
        /// </summary>
        public const int LastSlot = 8191;

        /// <summary>
        /// Returns the first valid meter slot number.
        /// </summary>
        public static int GetFirstSlot() => 1;

        /// <summary>
        /// Determines if a specified number represents a valid Dante meter slot number.
        /// </summary>
        /// <param name="slot">Specifies the slot number.</param>
        public static bool IsValidSlot(this int slot) => slot != InvalidSlot && slot <= LastSlot;
    }
}
