/*
 * Text display function that shows the device model name and starts out empty. RefreshDisplays
 * reads ModelName from a status object through the base's DisposeOptionsAndFindStore lookup. It
 * sends the name only when the lookup gives a non-null value. The nested builder creates one per
 * index with the "DeviceModel" id.
 */
using SolteRen.ConMon;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl {
    internal sealed class PaneToolboxSite : ConnectionLoaderToolboxSite {
        private static readonly TextValueEventArgs emptyValue = new TextValueEventArgs(string.Empty);

        public PaneToolboxSite(FunctionId functionId)
            : base(functionId, DisplayAs.Text, emptyValue) { }

        protected override void RefreshDisplays() {
            string? modelName = GetModelName();
            // A null model sends nothing, so the displays keep their last text.
            if (modelName != null) {
                SendToDisplays(new TextValueEventArgs(modelName));
            }
        }

        private string? GetModelName() {
            return DisposeOptionsAndFindStore(status => status.ModelName);
        }

        /// <summary>
        /// Builder that creates one instance per regularity and index, with sub-index 0.
        /// </summary>
        public class CommandSettingsToolboxSite : IBuildsDeviceControlComponent {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index) {
                return new PaneToolboxSite(new FunctionId("DeviceModel", regularity, index, 0));
            }
        }
    }
}
