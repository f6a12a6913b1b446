using System;
using System.Linq;

namespace HidLibrary
{
    /// <summary>
    /// A HID device, known by its device interface path.
    /// </summary>
    public class HidDevice
    {
        private const int OpenExisting = 3;

        public HidDevice(string devicePath)
        {
            DevicePath = devicePath;
        }

        public string DevicePath { get; private set; }

        /// <summary>
        /// While true, a running device event monitor keeps polling this device.
        /// </summary>
        public bool MonitorDeviceEvents { get; set; }

        /// <summary>
        /// True while a present HID device interface has this device's path.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return HidDevices.Enumerate(HidDevices.HidClassGuid)
                    .Any(device => string.Equals(device.Path, DevicePath, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Opens a handle on a device path. On failure the invalid handle value comes back and
        /// Marshal.GetLastWin32Error tells why.
        /// </summary>
        internal static IntPtr OrderLine(string devicePath, DeviceMode deviceMode, uint deviceAccess, ShareMode shareMode)
        {
            return RegistryEditor.CreateFile(devicePath, deviceAccess, (int) shareMode, IntPtr.Zero, OpenExisting, (int) deviceMode, IntPtr.Zero);
        }

        /// <summary>
        /// Closes a handle opened by OrderLine.
        /// </summary>
        internal static bool JoinOutline(IntPtr handle)
        {
            return RegistryEditor.CloseHandle(handle);
        }
    }
}
