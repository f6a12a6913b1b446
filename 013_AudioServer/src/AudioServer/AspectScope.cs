/*
 * Exposes a real-valued knob, shown in decibels, that drives an ActivatorInfo. The constructor
 * wires an assigner, snapshot storage keyed to the target's AutoSection and relative master/slave
 * grouping. Each hardware update traces the current value and then calls CheckToolbar on the
 * target.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.CmdIds;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestLib.Devices;

namespace AudioServer
{
    internal class AspectScope : RealGenericFunction
    {
        /// <summary>
        /// One zero value object is shared by all instances and handed to the base as its first
        /// argument.
        /// </summary>
        static readonly RealValueEventArgs firstCancel = new RealValueEventArgs(0);

        private readonly ActivatorInfo vhdOutGain;

        public AspectScope(string baseName, int commandID, AssignerRegularity assignerRegularity, int storageEnum,
         ActivatorInfo vhdOutGain) : base(firstCancel, -24.0, 0.0, Double.NaN, Double.NaN, false)
		{
			this.vhdOutGain = vhdOutGain;

            SetFunctions(new KnobGenericAssignerFunction(baseName, assignerRegularity, commandID, storageEnum, DisplayAs.Decibels, PRIRORA.DisplayUtils.StandardLegends.FxOutputGainLegends, this),
	            new OffsetRealSnapshotStorageGenericStorage(this, vhdOutGain.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

        void DeleteAspect()
        {
        }

        protected override void UpdateHardware()
        {
            ActivatorInfo.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "VhdOutGainFunction: Update Hardware called with value {0}", CurrentRealValue);
            // CurrentRealValue is only logged here; CheckToolbar is called with no argument.
            vhdOutGain.CheckToolbar();
        }
    }
}
