/*
 * Wraps a choice among seven filter types, starting from FilterTypeBell. Unlike its siblings, it
 * hands the DialogDictionary and the choice list to its PathCollection base instead of keeping a
 * field. Storage then reads AutoSection from SplitPlugin.
 */
using System.Collections.Generic;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;

namespace AudioServer
{
	internal class DriveLoader : PathCollection
    {
		/// <summary>
		/// The base receives this list as the set of choices, in this order. Being static, one list
		/// is shared by every instance.
		/// </summary>
		public static readonly List<DynamicsFilterType> syncObjectMap = new List<DynamicsFilterType>() { DynamicsFilterType.FilterTypeBell, DynamicsFilterType.FilterTypeLPF, DynamicsFilterType.FilterTypeHPF, DynamicsFilterType.FilterTypeLowShelf, DynamicsFilterType.FilterTypeHighShelf, DynamicsFilterType.FilterTypeBandPass, DynamicsFilterType.FilterTypeNotch };
		static readonly EnumValueEventArgs<DynamicsFilterType> wrapperID = new EnumValueEventArgs<DynamicsFilterType>(DynamicsFilterType.FilterTypeBell);
		
		public DriveLoader(string queryHeader,
			AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			DialogDictionary nodeLength)
			:	base(queryHeader, currentKeywords, firstUserData, timerMap, wrapperID, nodeLength, syncObjectMap)
        {
            // The enum assigner takes the filter-type legends and the frequency-type display.
            // Snapshots go to SplitPlugin.AutoSection, since this class stores no DialogDictionary
            // of its own.
            SetFunctions(new EnumGenericAssignerFunction<DynamicsFilterType>(queryHeader, currentKeywords, firstUserData, timerMap, StandardLegends.FilterTypeLegends, this, DisplayAs.DisplayFreqType), 
                    new SnapshotStorageGenericStorage(this, SplitPlugin.AutoSection),
                    new LinkToMasterSlaveGenericGrouping(this));
		}
		

        protected override void UpdateHardware()
        {
			// The base update runs first, then SplitReference, then DisconnectSelection, in that
			// fixed order.
			base.UpdateHardware();
			SplitPlugin.SplitReference();
			SplitPlugin.DisconnectSelection();
		}
    }
}
