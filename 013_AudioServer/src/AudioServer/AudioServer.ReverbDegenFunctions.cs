/*
 * Defines the Degen reverb block's mix, pre-delay and texture knob functions, each a real value
 * with a shared default. Each constructor stores its owning ActivityHelper and passes SetFunctions
 * an assigner, a snapshot store bound to the owner's AutoSection, and a grouping object, all built
 * around the function itself. Each UpdateHardware override traces the current value and then calls
 * one ActivityHelper method: ExitStub, EditView or AllocateTreeNode. That method does the unit
 * conversion, the locking and the DSP write.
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
    internal class ReverbDegenMixFunction : RealGenericFunction
    {
        /// <summary>
        /// One default instance shared by every mix function; 100 here becomes a DSP mix of 1.0
        /// once ExitStub divides by 100.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);

        private readonly ActivityHelper parent;

        public ReverbDegenMixFunction(string name, int blockNum, AssignerRegularity category, int fnum, ActivityHelper parent)
            : base(defaultValue, 0.0, 100.0)
        {
            // The parent must be non-null, because the storage argument below reads
            // parent.AutoSection and a null parent throws there.
            this.parent = parent;

            SetFunctions(new KnobGenericAssignerFunction(name, category, blockNum, fnum, DisplayAs.PositiveFixedRealValue,
                                    StandardLegends.FxMixLegends, this), 
                            new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this));

        }

        protected override void UpdateHardware()
        {
            ActivityHelper.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            // All conversion and locking live in ExitStub; this override only logs and delegates.
            parent.ExitStub();
        }
    }

    internal class ReverbDegenPreDelayFunction : RealGenericFunction
    {
        /// <summary>
        /// Pre-delay starts at 0, which EditView writes as 0 delay samples.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        private readonly ActivityHelper parent;

        public ReverbDegenPreDelayFunction(string name, int blockNum, AssignerRegularity category, int fnum, ActivityHelper parent)
            : base(defaultValue, 0.0, 160.0)
        {
            this.parent = parent;

            // Displayed as a time; EditView treats the value as milliseconds, so 160 at 48000 Hz
            // becomes 7680 samples.
            SetFunctions(new KnobGenericAssignerFunction(name, category, blockNum, fnum, DisplayAs.TimeFixedRealValue,
                                    StandardLegends.ReverbPreDelayLegends, this, false, ScaleType.Linear, double.NaN, 55.0),
                            new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this));

        }

        protected override void UpdateHardware()
        {
            ActivityHelper.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenPreDelayFunction: Update Hardware called with value {0}",
                                            CurrentRealValue);
            parent.EditView();
        }
    }

    internal class ReverbDegenTextureFunction : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        private readonly ActivityHelper parent;

        public ReverbDegenTextureFunction(string name, int blockNum, AssignerRegularity category, int fnum, ActivityHelper parent)
            : base(defaultValue, 0.0, 100.0)
        {
            this.parent = parent;

            SetFunctions(new KnobGenericAssignerFunction(name, category, blockNum, fnum, DisplayAs.PositiveFixedRealValue,
                                    StandardLegends.FxTextureLegends, this),
                            new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this));

        }

        protected override void UpdateHardware()
        {
            ActivityHelper.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenTextureFunction: Update Hardware called with value {0}", CurrentRealValue);
            // AllocateTreeNode squares value/100 before writing, so the default 0 stays 0 and 50
            // becomes 0.25.
            parent.AllocateTreeNode();
        }
    }
}
