/*
 * A numeric setting built from the shared value 2, with 0.5 and 10 passed to the base beside it,
 * is wired by ReduceDatabase to a linear bandwidth display, a storage object using the provider's
 * PrintAddin, and a PathProvider. UpdateHardware only calls the provider's JoinContext.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {

    internal class Builder : AssistantQueue {

        private static readonly RealValueEventArgs SimulIntegrationRateRange = new RealValueEventArgs(2d);
        private readonly ControlProvider _syncSlaveMasterWarning;

        public Builder(string controlName, AssignerRegularity databaseID, int leftMapping, int rightMapping,
            ControlProvider syncSlaveMasterWarning)
            : base(SimulIntegrationRateRange, 0.5, 10d, double.NaN, double.NaN) {

            // Must be assigned before ReduceDatabase, because the storage argument reads
            // PrintAddin through this field and would throw while it is still null.
            _syncSlaveMasterWarning = syncSlaveMasterWarning;

			ReduceDatabase(new XmlFileConverter(controlName, databaseID, leftMapping, rightMapping, DisplayAs.Common, StandardLegends.BandwidthLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1d, DisplayUnits.Nanoseconds), new SnapshotStorageGenericStorage(this, _syncSlaveMasterWarning.PrintAddin), new PathProvider(this));

        }

        private void UnregisterToolbar() {
        }

        protected override void UpdateHardware() {
			_syncSlaveMasterWarning.JoinContext();
        }
    }

}
