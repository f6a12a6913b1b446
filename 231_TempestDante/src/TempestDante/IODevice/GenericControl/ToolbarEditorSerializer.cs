/*
 * Shows the device's model name as text on an XY stack LED display, starting empty. The nested
 * builder creates it under the function id "DeviceModel".
 */
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl {
    internal sealed class ToolbarEditorSerializer : ToolboxHelperEditorSerializer {
        private static readonly TextValueEventArgs emptyText =
            new TextValueEventArgs(string.Empty);

        public ToolbarEditorSerializer(FunctionId functionId) : base(functionId, DisplayAs.XyStackLed,
            emptyText) {
        }

        /// <summary>
        /// When GetModelName returns null, nothing is sent and the previous text stays on the
        /// displays.
        /// </summary>
        protected override void RefreshDisplays() {
            string value = GetModelName();
            if (value != null)
                base.SendToDisplays(new TextValueEventArgs(value));
        }

        /// <summary>
        /// Selects ModelName from the manufacturer and versions status through the base's
        /// ViewConfig.
        /// </summary>
        private string GetModelName() {
            return ViewConfig(deviceManufacturerVersionsStatus => deviceManufacturerVersionsStatus.ModelName);
        }

        public class PluginTypeEditorSerializer : IBuildsDeviceControlComponent {
            #region IBuildsDeviceControlComponent members

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity,
                int index) {
                return new ToolbarEditorSerializer(new FunctionId("DeviceModel", regularity,
                    index));
            }

            #endregion
        }
    }
}
