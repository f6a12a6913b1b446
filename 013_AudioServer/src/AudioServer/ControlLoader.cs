/*
 * Exposes a real-valued control from 0 to 100, starting at 11, as a knob. The value is kept in
 * snapshots and grouped with linked instances. Whenever the value reaches hardware, it is logged
 * and the owning AddinSet is asked to push it out through DeployServer.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    // ReSharper disable once InconsistentNaming
    internal class ControlLoader : RealGenericFunction
    {
        private readonly AddinSet chorusBlock;
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(11);

        public ControlLoader(string functionName, int regular, AssignerRegularity regularity,
            int number, AddinSet block)
            : base(DefaultValue, 0, 100, double.NaN, double.NaN, false)
        {
            // Kept so UpdateHardware can reach the block; the same block also supplies the
            // AutoSection that backs snapshot storage.
            chorusBlock = block;
            SetFunctions(
                new KnobGenericAssignerFunction(functionName, regularity, regular, number,
                    DisplayAs.ModDepth, StandardLegends.ModDepthLegends, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            AddinSet.sessionHandle
                .TraceEvent(TraceEventType.Verbose, 0,
                    "ChorusVocalModDepthFunction: Update Hardware called with value {0}",
                    CurrentRealValue);
            chorusBlock.DeployServer();
        }
    }
}
