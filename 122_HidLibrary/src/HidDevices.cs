using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace HidLibrary
{
    /// <summary>
    /// Lists the present device interfaces of a device interface class.
    /// </summary>
    public static class HidDevices
    {
        /// <summary>
        /// One device interface: the path that opens it.
        /// </summary>
        public class DeviceInfo
        {
            public DeviceInfo(string path)
            {
                Path = path;
            }

            public string Path { get; private set; }
        }

        /// <summary>
        /// The device interface class of HID devices.
        /// </summary>
        internal static Guid HidClassGuid
        {
            get
            {
                Guid guid;
                RegistryEditor.HidD_GetHidGuid(out guid);
                return guid;
            }
        }

        /// <summary>
        /// The HID devices present now, one per top-level collection where the system lists them so.
        /// </summary>
        public static IEnumerable<HidDevice> Enumerate()
        {
            return HidSharp.DeviceList.Local.GetHidDevices().Select(device => new HidDevice(device)).ToList();
        }

        /// <summary>
        /// Returns the present device interfaces of the class, in the order the system lists
        /// them. An interface whose path cannot be read is skipped.
        /// </summary>
        internal static IEnumerable<DeviceInfo> Enumerate(Guid interfaceClassGuid)
        {
            List<DeviceInfo> devices = new List<DeviceInfo>();
            IntPtr deviceInfoSet = RegistryEditor.SetupDiGetClassDevs(ref interfaceClassGuid, null, IntPtr.Zero, RegistryEditor.DigcfPresent | RegistryEditor.DigcfDeviceInterface);
            if (deviceInfoSet == RegistryEditor.InvalidHandleValue)
                return devices;
            try
            {
                RegistryEditor.DeviceInterfaceData interfaceData = new RegistryEditor.DeviceInterfaceData();
                interfaceData.cbSize = Marshal.SizeOf(typeof (RegistryEditor.DeviceInterfaceData));
                for (int index = 0; RegistryEditor.SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref interfaceClassGuid, index, ref interfaceData); index++)
                {
                    RegistryEditor.DeviceInterfaceDetailData detailData = new RegistryEditor.DeviceInterfaceDetailData();
                    // cbSize is the size of the fixed part: the DWORD and one UTF-16 character,
                    // padded to 8 bytes on 64-bit.
                    detailData.cbSize = IntPtr.Size == 8 ? 8 : 6;
                    int requiredSize;
                    if (RegistryEditor.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, ref detailData, Marshal.SizeOf(typeof (RegistryEditor.DeviceInterfaceDetailData)), out requiredSize, IntPtr.Zero))
                        devices.Add(new DeviceInfo(detailData.DevicePath));
                }
            }
            finally
            {
                RegistryEditor.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return devices;
        }
    }
}
