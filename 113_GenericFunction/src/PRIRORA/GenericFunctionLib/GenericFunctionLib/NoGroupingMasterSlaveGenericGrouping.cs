/*
 * Grouping subclass that passes values through unchanged and fixes the base constructor flags to
 * true and false.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib.GenericFunctionLib
{
	public class NoGroupingMasterSlaveGenericGrouping 
		: MasterSlaveGenericGrouping
	{
		public NoGroupingMasterSlaveGenericGrouping(
			GenericFunction genericFunction) 
			: base(genericFunction, true, false) { }

		protected override ValueEventArgs 
			GetUngroupedValue(
				ValueEventArgs masterDisplayVal,
				ValueEventArgs masterDisplayValWhenGrouped,
				ValueEventArgs desiredDisplayVal,
				bool respectLockout)
		{
			// The master values and respectLockout are not used, so the desired value always comes
			// back as is.
			return desiredDisplayVal; 
		}

		protected override ValueEventArgs
			GetDisplayValue(
				ValueEventArgs masterDisplayVal,
				ValueEventArgs masterDisplayValWhenGrouped,
				ValueEventArgs preGroupingVal)
		{
			// The display value stays the pre-grouping value, whatever the master shows.
			return preGroupingVal;
		}
	}
}
