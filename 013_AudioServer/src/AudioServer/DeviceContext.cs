/*
 * A numeric setting built from the shared value 0, with -10000, 0 and -85 passed to the base,
 * shown in dBFS with the two aliases as its legends and backed by a BitmapLayout and a
 * DeploymentScope. UpdateHardware only calls the StreamInvoker's SearchCommand.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {

    internal class DeviceContext : AssistantQueue {

		private static readonly RealValueEventArgs DeviceViewer = new RealValueEventArgs(0d);

		private static readonly string[] DeviceDisplayAlias = new string[] { "TbDm", "TB Dim" };

        /// <summary>
        /// Unlike the ControlProvider fields in the sibling settings, this field is not read during
        /// construction, so its place relative to ReduceDatabase does not matter.
        /// </summary>
        private readonly StreamInvoker _syncCard;

        public DeviceContext(string controlName, AssignerRegularity databaseID, int leftMapping, int rightMapping,
            StreamInvoker syncCard)

            : base(DeviceViewer, -10000d, 0d, -85d, double.NaN) {

            _syncCard = syncCard;

			ReduceDatabase(new XmlFileConverter(controlName, databaseID, leftMapping, rightMapping, DisplayAs.DBFS, DeviceDisplayAlias, this, false, ScaleType.Linear, double.NaN, double.NaN, 1d, DisplayUnits.Nanoseconds), new BitmapLayout(this, GenericStorageProjectItemType.IVuSelectab), new DeploymentScope(this));
		}

        private void UnregisterToolbar() {
        }

        protected override void UpdateHardware() {
			_syncCard.SearchCommand();
        }
    }

}
