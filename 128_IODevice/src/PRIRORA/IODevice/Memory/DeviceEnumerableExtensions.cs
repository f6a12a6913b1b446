/*
 * Finds, among devices on the given daisy-chain index, the first controllable one that reports
 * operating at the control-memory address, or null when none matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.Memory
{
    public static class DeviceEnumerableExtensions
    {
        public static IControllableDevice GetControllableDevice(this IEnumerable<DeviceDriverBase> devices, int daisyChainIndex, int addressInControlMemory)
        {
            return devices.Where(s => s.IndexOnHost == daisyChainIndex).OfType<IControllableDevice>().FirstOrDefault(s => s.OperatesInMemoryLocation((uint)addressInControlMemory));
        }
    }
}
