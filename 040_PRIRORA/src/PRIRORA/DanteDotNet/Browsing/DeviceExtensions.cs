/*
 * Extension helpers that look up a device among those returned by Device.GetAllValidDevices,
 * matching either by exact name or by device id, and map an id back to that device's name.
 */
using SolteRen;
using SolteRen.Browsing;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Browsing
{
    public static class DeviceExtensions
    {
        public static DeviceId SafelyGetDeviceId(this Device device)
        {
            // Null-conditional access returns null when the device or its DanteInstanceId is null,
            // instead of throwing.
            return device?.DanteInstanceId?.DanteDeviceId;
        }

        public static Device GetDevice(this string browsedName)
        {
            PriroraAssert.Assert(browsedName != null);

            // The first match wins, and the result is null when nothing matches; string.Equals
            // here is ordinal and case-sensitive.
            return Device.GetAllValidDevices().FirstOrDefault(device => browsedName.Equals(device.Name));
        }

        public static Device GetDevice(this DeviceId deviceId)
        {
            PriroraAssert.Assert(deviceId != null);

            return Device.GetAllValidDevices().FirstOrDefault(device => deviceId.Equals(device.SafelyGetDeviceId()));
        }

        public static string ResolveIdToName(DeviceId deviceId)
        {
            PriroraAssert.Assert(deviceId != null);

            return GetDevice(deviceId)?.Name;
        }       
    }
}
