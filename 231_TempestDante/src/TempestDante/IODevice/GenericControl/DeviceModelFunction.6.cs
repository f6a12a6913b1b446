/*
 * Shows a device's model name as a read-only text line, initially empty. Each refresh resolves
 * ModelName through ResolveSymbolAndTestStream and sends it to the displays unless the result is
 * null. A nested MEF-exported factory builds instances named "DeviceModel".
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl {
    internal sealed class DeviceModelFunction : PageStubLoader {
        public DeviceModelFunction(FunctionId functionId)
            : base(functionId, DisplayAs.TextLineValue, Empty) {
        }

        /// <summary>
        /// Being static, this is set before the constructor passes it to the base, even though it
        /// is declared later.
        /// </summary>
        private static readonly TextValueEventArgs Empty = new TextValueEventArgs(string.Empty);

        protected override void RefreshDisplays() {
            string model = GetModel();
            if (model != null) {
                SendToDisplays(new TextValueEventArgs(model));
            }
        }

        private string GetModel() {
            return ResolveSymbolAndTestStream(modelSelector);
        }
        /// <summary>
        /// One delegate per instance, reused on every refresh.
        /// </summary>
        private readonly Func<SolteRen.ConMon.DeviceManufacturerVersionsStatus, string> modelSelector = SelectModelName;

        private static string SelectModelName(SolteRen.ConMon.DeviceManufacturerVersionsStatus status) {
            return status.ModelName;
        }

#pragma warning disable 169
        [Export(typeof(ProcessQueueRegistryTree))]
        private class Factory : ProcessQueueRegistryTree {
            FileServiceRegistryTree ProcessQueueRegistryTree.TestStream(AssignerRegularity regularity, int index) {
                return new DeviceModelFunction(new FunctionId("DeviceModel", regularity, index));
            }
        }
#pragma warning restore 169
    }
}
