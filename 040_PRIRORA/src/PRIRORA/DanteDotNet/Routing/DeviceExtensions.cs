/*
 * Returns the first open device whose browsed name matches exactly (ordinal, case-sensitive), or
 * null when none matches or the match isn't a RoutingDevice.
 */
using System;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;

namespace PRIRORA.DanteDotNet.Routing
{
    public static class DeviceExtensions
    {
        public static RoutingDevice ResolveNameToDevice(string browsedName) =>
            SolteRen.Routing.Device.GetAllOpenDevices().FirstOrDefault(device => string.Equals(device.Names.BrowsedName, browsedName)) as RoutingDevice;
    }
}
