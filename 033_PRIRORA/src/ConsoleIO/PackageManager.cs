/*
 * Declares the sub-host ID, slot index and slot name an implementer exposes.
 */
namespace ConsoleIO
{
	internal interface PackageManager
	{
		PRIRORA.ConsoleIO.SubHostID SubHostId { get; }
		int SlotIndex { get; }
		string SlotName { get; }
	}
}
