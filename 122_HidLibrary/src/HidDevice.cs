using System;
using System.Linq;
using HidSharp.Reports;

namespace HidLibrary
{
    /// <summary>
    /// A HID device, known by its device interface path.
    /// </summary>
    public class HidDevice
    {
        private const int OpenExisting = 3;

        private HidSharp.HidDevice m_device;

        public HidDevice(string devicePath)
        {
            DevicePath = devicePath;
        }

        internal HidDevice(HidSharp.HidDevice device)
            : this(device.DevicePath)
        {
            m_device = device;
        }

        /// <summary>
        /// The usage page and usage of the device's top-level collection.
        /// </summary>
        public HidDeviceCapabilities Capabilities
        {
            get
            {
                var device = Device;
                try
                {
                    uint usage = device == null ? 0 : device.GetReportDescriptor().DeviceItems.First().Usages.GetAllValues().FirstOrDefault();
                    return new HidDeviceCapabilities((short)(usage >> 16), (short)(usage & 0xFFFF));
                }
                catch (Exception)
                {
                    // A device whose descriptor cannot be read (no access to it) has no usage.
                    return new HidDeviceCapabilities(0, 0);
                }
            }
        }

        public HidDeviceAttributes Attributes => Device == null ? new HidDeviceAttributes(0, 0) : new HidDeviceAttributes(Device.VendorID, Device.ProductID);

        public string Product => ReadString(device => device.GetProductName());

        public string Manufacturer => ReadString(device => device.GetManufacturer());

        /// <summary>
        /// The number of the hub port the device is plugged into; 0 when it cannot be told.
        /// </summary>
        public ulong UsbPort
        {
            get
            {
                try
                {
                    return Device == null ? 0 : (ulong)Device.GetUsbPort().PortNumber;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public void Show(string preamble)
        {
            Console.WriteLine("{0}Path: {1}", preamble, DevicePath);
            Console.WriteLine("{0}Product: {1}, manufacturer: {2}", preamble, Product, Manufacturer);
            Console.WriteLine("{0}vid: {1}, pid: {2}, port: {3}", preamble, Attributes.VendorHexId, Attributes.ProductHexId, UsbPort);
            Console.WriteLine("{0}Usage page: 0x{1:X4}, usage: 0x{2:X4}", preamble, Capabilities.UsagePage, Capabilities.Usage);
        }

        public override string ToString()
        {
            return $"{Product} ({DevicePath})";
        }

        /// <summary>
        /// The device as the HID library lists it; null when no present device has this path.
        /// </summary>
        private HidSharp.HidDevice Device
        {
            get
            {
                if (m_device == null)
                    m_device = HidSharp.DeviceList.Local.GetHidDevices().FirstOrDefault(device => string.Equals(device.DevicePath, DevicePath, StringComparison.OrdinalIgnoreCase));
                return m_device;
            }
        }

        internal bool TryOpen(out HidSharp.HidStream stream, out ReportDescriptor descriptor)
        {
            stream = null;
            descriptor = null;
            try
            {
                if (Device == null || !Device.TryOpen(out stream))
                    return false;
                descriptor = Device.GetReportDescriptor();
                return true;
            }
            catch (Exception)
            {
                stream?.Dispose();
                stream = null;
                return false;
            }
        }

        private string ReadString(Func<HidSharp.HidDevice, string> read)
        {
            try
            {
                return Device == null ? string.Empty : read(Device);
            }
            catch (Exception)
            {
                return string.Empty;
            }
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
