/*
 * Abstract base that leaves both legend and value display to subclasses and adds nothing beyond
 * the IDisplaysLegend contract.
 */
using PRIRORA.DeviceManagement;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
	internal abstract class LegendDisplayBase : IDisplaysLegend
	{
		/// <summary>
		/// Protected, so only derived displays construct it.
		/// </summary>
		protected LegendDisplayBase()
		{
		}

		#region IDisplaysLegend Members

		public abstract void DisplayLegend(PrepareEventArgs args);

		public abstract void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs args,
			PrepareEventArgs lastPrepareArgs, bool recentlyMoved);

		#endregion
	}
}
