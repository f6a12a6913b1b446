/*
 * Defines two knob functions for the gated reverb block NodeFactory: verb diffusion and gate
 * release time. Each passes its owner's AutoSection to a snapshot store. On UpdateHardware, each
 * traces its value and calls a NodeFactory method that converts and writes it.
 */
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioEngineLib;

using PRIRORA.DisplayUtils;
using PRIRORA.RalneRen.Platform.SettingsViewer;


namespace AudioServer
{
    /// <summary>
    /// Functions for use with Reverbs
    /// </summary>
    /// <remarks>
    /// A reverb is a function set on a processing block
    /// </remarks>
    internal class ReverbGatedVerbDiffusionFunction : RealGenericFunction
    {
        /// <summary>
        /// Diffusion starts at 80, which ToggleView writes as a DiffMul of 0.8.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(80);

        private readonly NodeFactory parent;

        public ReverbGatedVerbDiffusionFunction(string name, int blockNum, AssignerRegularity category, int fnum, NodeFactory parent)
            : base(defaultValue, 0.0, 100.0)
        {
            // Set first, and must be non-null, since the storage argument reads
            // parent.AutoSection.
            this.parent = parent;

            SetFunctions(new KnobGenericAssignerFunction(name, category, blockNum, fnum, DisplayAs.PositiveFixedRealValue,
                                    StandardLegends.ReverbDiffusionLegends, this), 
                            new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this));

        }

        protected override void UpdateHardware()
        {
            NodeFactory.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedVerbDiffusionFunction: Update Hardware called with value {0}", CurrentRealValue);
            parent.ToggleView();
        }
    }

    internal class ReverbGatedGateReleaseTimeFunction : RealGenericFunction
    {
        /// <summary>
        /// Release defaults to 120 ms; RegisterMethod turns the milliseconds into a per-sample
        /// decay factor.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(120);

        private readonly NodeFactory parent;

        public ReverbGatedGateReleaseTimeFunction(string name, int blockNum, AssignerRegularity category, int fnum, NodeFactory parent)
            : base(defaultValue, 50.0, 500.0) 
        {
            this.parent = parent;

            SetFunctions(new KnobGenericAssignerFunction(name, category, blockNum, fnum, DisplayAs.TimeFixedRealValue,
                                    StandardLegends.DynReleaseLegends, this), 
                            new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this));

        }

        protected override void UpdateHardware()
        {
            NodeFactory.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedGateReleaseTimeFunction: Update Hardware called with value {0}", CurrentRealValue);
            // The conversion needs the session sample rate, so it is done in the block rather than
            // here.
            parent.RegisterMethod();
        }
    }
}
