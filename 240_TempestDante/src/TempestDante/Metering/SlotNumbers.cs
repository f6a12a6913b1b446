namespace TempestDante.Metering
{
	/// <summary>
	/// Helpers for checking meter slot numbers.
	/// </summary>
	internal static class SlotNumbers
	{
		public const int NoSlot = 0;
		/// <summary>
		/// Slot numbers above this are never allocated.
		/// </summary>
		public const int LastSlot = 8191;

		public static int FirstSlot() => NoSlot + 1;

		/// <summary>
		/// Valid slots run from 1 to 8191; 0 means no slot.
		/// </summary>
		public static bool IsValidSlot(this int slotNumber) => slotNumber != NoSlot && slotNumber <= LastSlot;
	}
}
