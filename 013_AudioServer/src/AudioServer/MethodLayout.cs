/*
 * Defines a percentage knob using the mix legends for an AssemblyInfo. It has offset snapshot
 * storage in that object's AutoSection and relative grouping. Each hardware update traces the
 * value and calls AttachDirectory on the AssemblyInfo.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer;
using PRIRORA.CommsCommandLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestLib.Devices;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class MethodLayout : RealGenericFunction
    {
        /// <summary>
        /// Unlike the zero value shared by the sibling knobs, this one starts from a value object
        /// of 100, the same as the upper number passed to the base.
        /// </summary>
        static readonly RealValueEventArgs firstCancel = new RealValueEventArgs(100);

        /// <summary>
        /// Not readonly, but assigned only in the constructor.
        /// </summary>
        private AssemblyInfo input;

        public MethodLayout(string baseName, int commandID, AssignerRegularity assignerRegularity, int storageEnum,
            AssemblyInfo input) : base(firstCancel, 0, 100, Double.NaN, Double.NaN, false)
        {
            this.input = input;

            SetFunctions(new KnobGenericAssignerFunction(baseName, assignerRegularity, commandID, storageEnum, DisplayAs.Percentage, PRIRORA.DisplayUtils.StandardLegends.FxMixLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, input.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        void DeleteAspect()
        {
        }
        protected override void UpdateHardware()
        {
            AssemblyInfo.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "PhaserClassicMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            input.AttachDirectory();
        }
    }
}
