/*
 * Shows the device's manufacturer name as text on an XY stack LED display, starting from an empty
 * string. The nested builder creates it under the function id "DeviceManufacturer".
 */
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl {
    internal sealed class DirectoryTableEditorSerializer : ToolboxHelperEditorSerializer {
        private static readonly TextValueEventArgs emptyText =
            new TextValueEventArgs(string.Empty);

        public DirectoryTableEditorSerializer(FunctionId functionId) : base(functionId, DisplayAs.XyStackLed,
            emptyText) {
        }

        /// <summary>
        /// A null name sends nothing, so the displays keep whatever text they last received,
        /// initially the empty text.
        /// </summary>
        protected override void RefreshDisplays() {
            string value = GetManufacturerName();
            if (value != null)
                base.SendToDisplays(new TextValueEventArgs(value));
        }

        /// <summary>
        /// Reads ManufacturerName through the base's ViewConfig with a selector over the
        /// manufacturer and versions status.
        /// </summary>
        private string GetManufacturerName() {
            return ViewConfig(deviceManufacturerVersionsStatus =>
                deviceManufacturerVersionsStatus.ManufacturerName);
        }

        public class ControlDictionaryEditorSerializer : IBuildsDeviceControlComponent {
            #region IBuildsDeviceControlComponent members

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity,
                int index) {
                return new DirectoryTableEditorSerializer(new FunctionId("DeviceManufacturer", regularity,
                    index));
            }

            #endregion
        }
    }
}
