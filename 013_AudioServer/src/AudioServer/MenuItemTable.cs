/*
 * Wraps one numeric setting drawn as an integer knob. The base gets RealValueEventArgs(0), 0 and
 * 19, and NaN twice. Offset storage keeps snapshots in the DialogDictionary's AutoSection, and
 * each hardware update calls FreeAddin on it.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class MenuItemTable : RealGenericFunction
    {
        readonly DialogDictionary wrapperLength;
        static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(0);
        private void QuoteStream()
        {
        }
        
        public MenuItemTable(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, DialogDictionary nodeLength)
            : base(wrapperID, 0, 19, double.NaN, double.NaN, false)
        {
            // Assigned before SetFunctions, because the storage argument dereferences it.
            wrapperLength = nodeLength;

            SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap,
						DisplayAs.DisplayInt, PRIRORA.DisplayUtils.StandardLegends.DynMakeUpGainLegends,
						this),
                                new OffsetRealSnapshotStorageGenericStorage(this,
                                    wrapperLength.AutoSection),
                                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            wrapperLength.FreeAddin();
        }
    }
}
