/*
 * Abstract storage base that receives value events with their origin and exposes a Loading flag
 * that only subclasses can set.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
	public abstract class GenericStorage
	{
		public abstract void StoreEvent(ValueEventArgs ungroupedVal, FunctionNewValueOrigin valueOrigin);


		public bool Loading { get; protected set; }

	}
}
