using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.USBTiles;

namespace USBTiles
{
	/// <summary>
	/// This class is a placeholder for a more generally defined NetworkSettingsConditionSet.
	/// Right now, it doesn't do anything.
	/// </summary>
	abstract class NetworkSettingsConditionSet : IDisplaysLegend
	{
		protected NetworkSettingsConditionSet()
		{
		}

		/// <summary>
		/// Both display members throw, so any caller that reaches them gets
		/// NotImplementedException.
		/// </summary>
		public void DisplayLegend(PrepareEventArgs args)
		{
			throw new System.NotImplementedException();
		}

		public void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs args,
			PrepareEventArgs lastPrepareArgs, bool recentlyMoved)
		{
			throw new System.NotImplementedException();
		}
	}
}
