/*
 * A frequency setting built from the shared value 1000, with 20 and 20000 passed to the base,
 * shown on a logarithmic scale with frequency legends. Its storage object takes the provider's
 * PrintAddin, and UpdateHardware only calls the provider's TestDevice.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    using PRIRORA.GenericFunctionLib;

    internal class DeviceInfo : AssistantQueue {

        private static readonly RealValueEventArgs DeviceInfoView = new RealValueEventArgs(1000d);
        private readonly  ControlProvider _syncSlaveMasterWarning;

		public DeviceInfo(string controlName, AssignerRegularity databaseID, int leftMapping, int rightMapping,
            ControlProvider syncSlaveMasterWarning)
            : base(DeviceInfoView, 20d, 20000d, double.NaN, double.NaN) {

            // Assigned before ReduceDatabase because the FunctionService argument reads PrintAddin
            // through this field.
            _syncSlaveMasterWarning = syncSlaveMasterWarning;

			ReduceDatabase(new XmlFileConverter(controlName, databaseID, leftMapping, rightMapping, DisplayAs.DisplayAsFreq, StandardLegends.FreqLegends, this, false, ScaleType.Log, double.NaN, double.NaN, 1d, DisplayUnits.Nanoseconds), new FunctionService(this, _syncSlaveMasterWarning.PrintAddin), new EmulatorTree(this, null));

        }

        private void UnregisterToolbar() {
        }

        protected override void UpdateHardware() {
			_syncSlaveMasterWarning.TestDevice();
        }
    }

}
