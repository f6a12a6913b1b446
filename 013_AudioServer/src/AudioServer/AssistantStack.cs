/*
 * Wraps one numeric setting. The constructor passes the shared RealValueEventArgs(0), then 0, 24,
 * 0.01f and NaN, to the base. SetFunctions then wires a knob assigner, an offset snapshot store
 * and an offset grouping. Every hardware update becomes one ChangeForm call on the
 * DialogDictionary.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AssistantStack : RealGenericFunction
    {
        readonly DialogDictionary wrapperLength;
        static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(0);
        private void QuoteStream()
        {
        }

        public AssistantStack(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap,
         DialogDictionary nodeLength) : base(wrapperID, 0, 24, 0.01f, double.NaN, false)
        {
            // Must be assigned before SetFunctions, because the storage argument reads AutoSection
            // from this field and would hit a null field otherwise.
            wrapperLength = nodeLength;

            SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap,
                DisplayAs.DisplayInt,
                PRIRORA.DisplayUtils.StandardLegends.DynKneeLegends,
                this),
                new OffsetRealSnapshotStorageGenericStorage(this, wrapperLength.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

		protected override void UpdateHardware()
        {
            wrapperLength.ChangeForm();
		}
    }
}
