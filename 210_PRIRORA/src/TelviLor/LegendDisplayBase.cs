/*
 * Abstract base that leaves both IDisplaysLegend members to subclasses and holds no state of its
 * own.
 */
using PRIRORA.DeviceManagement;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TelviLor
{
	internal abstract class LegendDisplayBase : IDisplaysLegend
	{
		protected LegendDisplayBase()
		{
		}

		public abstract void DisplayLegend(PrepareEventArgs args);

		/// <summary>
		/// Each value arrives with the last prepare arguments and a recently-moved flag; how they
		/// are used is up to the subclass.
		/// </summary>
		public abstract void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs args, PrepareEventArgs lastPrepareArgs, bool recentlyMoved);
	}
}
