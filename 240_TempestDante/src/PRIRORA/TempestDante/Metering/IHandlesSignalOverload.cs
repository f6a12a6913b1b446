/*
 * Lets an object tied to a meter slot number react when that slot overloads.
 */
using System;

namespace PRIRORA.TempestDante.Metering
{
	public interface IHandlesSignalOverload
	{
        int MeterSlotNumber { get; }

        void HandleOverload();

		Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback { get; set; }
	}
}
