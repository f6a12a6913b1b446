/*
 * A threshold setting built from the shared value -48, with -80 and 0 passed to the base, shown in
 * dBFS with DynThresholdLegends. UpdateHardware only calls the parent ConfigTree's ListDevice.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    using PRIRORA.GenericFunctionLib;

    internal class NodeEventArgs : AssistantQueue {

		private static readonly RealValueEventArgs ThresholdContext = new RealValueEventArgs(-48d);

        private ConfigTree _parentContainer;

        public NodeEventArgs(string controlName, AssignerRegularity databaseID, int leftMapping, int rightMapping,
            ConfigTree parentContainer)
            : base(ThresholdContext, -80d, 0d, double.NaN, double.NaN) {

            _parentContainer = parentContainer;
			// The boolean argument to XmlFileConverter is true here, unlike in the sibling
			// settings. PrintAddin is read from the parameter, so this call does not depend on the
			// field assignment above.
			ReduceDatabase(new XmlFileConverter(controlName, databaseID, leftMapping, rightMapping, DisplayAs.DBFS, StandardLegends.DynThresholdLegends, this, true, ScaleType.Linear, double.NaN, double.NaN, 1d, DisplayUnits.Nanoseconds), new MenuItemService(this, parentContainer.PrintAddin), new DeploymentToken(this, null));
		}

        private void UnregisterToolbar() {
        }

        protected override void UpdateHardware() {
			_parentContainer.ListDevice();
        }
    }

}
