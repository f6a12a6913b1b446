/*
 * Defines a knob, shown in decibels, for a ReferenceDictionary. It has snapshot storage tied to
 * that object's AutoSection and relative master/slave grouping. On each hardware update it only
 * calls PublishNode on the ReferenceDictionary, without tracing.
 */
using PRIRORA.AudioServer.CmdIds;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestLib.Devices;

namespace AudioServer
{
    internal class BuilderList : RealGenericFunction
    {
        static readonly RealValueEventArgs firstCancel = new RealValueEventArgs(0);

        private ReferenceDictionary fxReturnGain;

        public BuilderList(string parentPath, int commandID, AssignerRegularity assignerRegularity, int storageEnum,
            ReferenceDictionary fxReturnGain)
            : base(firstCancel, -20, 20, double.NaN, double.NaN, false)
		{
			this.fxReturnGain = fxReturnGain;

            // fxReturnGain must be non-null here, because its AutoSection is read while the
            // storage is built.
            SetFunctions(new KnobGenericAssignerFunction(parentPath, assignerRegularity, commandID, storageEnum, DisplayAs.Decibels, PRIRORA.DisplayUtils.StandardLegends.FxOutputGainLegends, this),
	            new OffsetRealSnapshotStorageGenericStorage(this, fxReturnGain.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
        
		void DeleteAspect()
		{
		}

		protected override void UpdateHardware()
		{
            fxReturnGain.PublishNode();
		}
	}
}
