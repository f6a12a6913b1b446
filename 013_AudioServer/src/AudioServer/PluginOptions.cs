/*
 * Real-valued control that defaults to 0.15 and is limited to 0.01–10.0. It is wired to a knob,
 * factor-based snapshot storage and factor-based relative grouping. Each hardware update is traced
 * and then passed on by calling ChangeAspect on the DatabaseStream given to the constructor.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class PluginOptions : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.15);
        private readonly DatabaseStream databaseStream;

        public PluginOptions(string functionName, int ownerIndex, AssignerRegularity regularity,
            int ownerId, DatabaseStream stream)
            : base(defaultValue, 0.01, 10.0)
        {
            this.databaseStream = stream;
            // The snapshot storage reads stream.ResolveDeployment here, so stream must be non-null
            // at construction as well as in UpdateHardware.
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, ownerIndex, ownerId,
                DisplayAs.FlangerPanningModRateHz, StandardLegends.ModRateLegends, this),
                new FactorRealSnapshotStorageGenericStorage(this, stream.ResolveDeployment), new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        private void CloseIcon()
        {
        }

        protected override void UpdateHardware()
        {
            DatabaseStream.logSet.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "FlangerPanningModRateFunction: Update Hardware called with value {0}",
                CurrentRealValue);
            databaseStream.ChangeAspect();
        }
    }
}
