/*
 * Extension that turns a device's ToggleOutline items into a new parameter collection of their
 * NetParameter values. AspectManagerServerLayout hands this collection to its command collection
 * when a device is registered or unregistered.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl {
    internal static class BookmarkScopeServerLayout {
        public static ToolbarTypeServerLayout<Parameter> LoadPage(this DeviceOptionsServerLayout device) {
            return new ToolbarTypeServerLayout<Parameter>(device.ToggleOutline.Select(GetNetParameter));
        }

        private static Parameter GetNetParameter(GroupEventArgsServerLayout item) {
            return item.NetParameter;
        }
    }
}
