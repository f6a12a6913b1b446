/*
 * Assigns items to consecutive slots of one terminal and hands the slot-to-item map to the
 * settings object.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine
{
	public static class ClientLayoutServerLayout
	{
		public static void EnablePane<T>(this DirectorySettingsServerLayout<T> settings, Terminal terminal, IEnumerable<T> items, uint firstSlot = 0u)
		{
			// Slots count from firstSlot plus one: firstSlot 4 with three items gives slots 5, 6
			// and 7.
			Dictionary<DialogLayoutServerLayout, T> slots = items
				.Select((x, index) => new DriveContextServerLayout<T, short>(x, (short)((long)((ulong)firstSlot) + (long)index + 1L)))
				.ToDictionary(x => new DialogLayoutServerLayout(terminal, x.terminalSlotNumber), x => x.objectToAssign);
			settings.QuoteReference(slots);
		}
	}
}
