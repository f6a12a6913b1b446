/*
 * Groups name values under a master and its slaves, but never lets grouping replace a member's own
 * value.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
	public class NameMasterSlaveGenericGrouping : MasterSlaveGenericGrouping
	{
		public NameMasterSlaveGenericGrouping(GenericFunction genericFunction)
			: base(genericFunction, true, false)
		{
		}

		/// <summary>
		/// Ungrouping always gives the member's desired value and ignores the master's values and
		/// the lockout flag.
		/// </summary>
		protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs desiredDisplayVal, bool respectLockout)
		{
			return desiredDisplayVal;
		}

		/// <summary>
		/// While grouped, the display shows the value held before grouping rather than the master's
		/// value.
		/// </summary>
		protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs preGroupingVal)
		{
			return preGroupingVal;
		}
	}
}
