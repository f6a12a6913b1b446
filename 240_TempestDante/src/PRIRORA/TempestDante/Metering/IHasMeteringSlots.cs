/*
 * Exposes a count of meter slots and the slot numbers themselves.
 */
using System.Collections.Generic;

namespace PRIRORA.TempestDante.Metering
{
	public interface IHasMeteringSlots
    {
		uint SlotCount { get; }

		IEnumerable<uint> Slots { get; }
	}
}
