/*
 * Defines a knob, shown in decibels with the FX output gain legends, for a SymbolContext. It has
 * offset snapshot storage in that object's AutoSection and relative grouping. Each hardware update
 * traces the plain number and calls PublishNode on the SymbolContext.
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
    internal class PaneContext : RealGenericFunction
    {
        /// <summary>
        /// One zero value object is shared by all instances.
        /// </summary>
        static readonly RealValueEventArgs firstCancel = new RealValueEventArgs(0);

        private readonly SymbolContext tapeEchoOutputGain;

        public PaneContext(string baseName, AssignerRegularity assignerRegularity, int commandID, int storageEnum,
            SymbolContext tapeEchoOutputGain) : base(firstCancel, -24.0, 6.0, Double.NaN, Double.NaN, false)
		{
			this.tapeEchoOutputGain = tapeEchoOutputGain;

            SetFunctions(new KnobGenericAssignerFunction(baseName, assignerRegularity, commandID, storageEnum, DisplayAs.Decibels, PRIRORA.DisplayUtils.StandardLegends.FxOutputGainLegends, this),
	            new OffsetRealSnapshotStorageGenericStorage(this, tapeEchoOutputGain.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

        void DeleteAspect()
        {
        }

        protected override void UpdateHardware()
        {
            // Logs CurrentRealValue.RealValue, the plain number, where the sibling knobs log the
            // value object itself.
            SymbolContext.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoOutputGainFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            tapeEchoOutputGain.PublishNode();
        }
    }
}
