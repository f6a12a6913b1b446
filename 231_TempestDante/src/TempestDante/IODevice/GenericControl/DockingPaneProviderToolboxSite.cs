/*
 * Text display function that shows the device manufacturer name and starts out empty.
 * RefreshDisplays reads ManufacturerName from a status object through the base's
 * DisposeOptionsAndFindStore lookup. It sends the name only when the lookup gives a non-null
 * value. The nested builder creates one per index with the "DeviceManufacturer" id.
 */
using SolteRen.ConMon;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl {
    internal sealed class DockingPaneProviderToolboxSite : ConnectionLoaderToolboxSite {
        private static readonly TextValueEventArgs emptyValue = new TextValueEventArgs(string.Empty);

        public DockingPaneProviderToolboxSite(FunctionId functionId)
            : base(functionId, DisplayAs.Text, emptyValue) { }

        protected override void RefreshDisplays() {
            string? manufacturerName = GetManufacturerName();
            // A null name sends nothing, so the displays keep whatever they last showed.
            if (manufacturerName != null) {
                SendToDisplays(new TextValueEventArgs(manufacturerName));
            }
        }

        private string? GetManufacturerName() {
            return DisposeOptionsAndFindStore(status => status.ManufacturerName);
        }

        /// <summary>
        /// Builder that creates one instance per regularity and index, with sub-index 0.
        /// </summary>
        public class DiskToolboxSite : IBuildsDeviceControlComponent {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index) {
                return new DockingPaneProviderToolboxSite(new FunctionId("DeviceManufacturer", regularity, index, 0));
            }
        }
    }
}
