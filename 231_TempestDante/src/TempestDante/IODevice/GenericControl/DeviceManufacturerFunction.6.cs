/*
 * Shows a device's manufacturer name as a read-only text line, starting from empty text. On each
 * refresh it passes a ManufacturerName selector to ResolveSymbolAndTestStream and sends the result
 * to the displays only when it is not null. A nested MEF-exported factory creates instances named
 * "DeviceManufacturer".
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl {
    internal sealed class DeviceManufacturerFunction : PageStubLoader {
        public DeviceManufacturerFunction(FunctionId functionId)
            : base(functionId, DisplayAs.TextLineValue, Empty) {
        }

        /// <summary>
        /// Static initialization runs before any constructor, so the base receives this empty
        /// value, not null, despite the declaration order.
        /// </summary>
        private static readonly TextValueEventArgs Empty = new TextValueEventArgs(string.Empty);

        protected override void RefreshDisplays() {
            string manufacturer = GetManufacturer();
            if (manufacturer != null) {
                SendToDisplays(new TextValueEventArgs(manufacturer));
            }
        }

        private string GetManufacturer() {
            return ResolveSymbolAndTestStream(manufacturerSelector);
        }
        /// <summary>
        /// Kept in a field so every refresh reuses one delegate instead of creating a new one per
        /// call.
        /// </summary>
        private readonly Func<SolteRen.ConMon.DeviceManufacturerVersionsStatus, string> manufacturerSelector = SelectManufacturerName;

        private static string SelectManufacturerName(SolteRen.ConMon.DeviceManufacturerVersionsStatus status) {
            return status.ManufacturerName;
        }

#pragma warning disable 169
        [Export(typeof(ProcessQueueRegistryTree))]
        private class Factory : ProcessQueueRegistryTree {
            FileServiceRegistryTree ProcessQueueRegistryTree.TestStream(AssignerRegularity regularity, int index) {
                return new DeviceManufacturerFunction(new FunctionId("DeviceManufacturer", regularity, index));
            }
        }
#pragma warning restore 169
    }
}
