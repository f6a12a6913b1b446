using System;
using System.Runtime.InteropServices;

namespace HidLibrary
{
    /// <summary>
    /// Windows calls and the USB hub request and reply layouts (usbioctl.h, packed to 1 byte)
    /// that the library uses.
    /// </summary>
    internal static class RegistryEditor
    {
        internal const int DigcfPresent = 0x2;
        internal const int DigcfDeviceInterface = 0x10;
        internal static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        /// <summary>
        /// Name buffers hold as many UTF-16 characters as fit in a 200-byte reply after the two
        /// leading ULONGs.
        /// </summary>
        private const int NameLength = 96;

        /// <summary>
        /// DeviceIoControl.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        internal static extern bool SearchOutline(IntPtr hDevice, uint dwIoControlCode, byte[] lpInBuffer, uint nInBufferSize, byte[] lpOutBuffer, uint nOutBufferSize, ref uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, int dwShareMode, IntPtr lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, int flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, int memberIndex, ref DeviceInterfaceData deviceInterfaceData);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref DeviceInterfaceData deviceInterfaceData, ref DeviceInterfaceDetailData deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, out int requiredSize, IntPtr deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        [DllImport("hid.dll")]
        internal static extern void HidD_GetHidGuid(out Guid hidGuid);

        /// <summary>
        /// SP_DEVICE_INTERFACE_DATA.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DeviceInterfaceData
        {
            internal int cbSize;
            internal Guid interfaceClassGuid;
            internal int flags;
            internal IntPtr reserved;
        }

        /// <summary>
        /// SP_DEVICE_INTERFACE_DETAIL_DATA with room for a 256-character path.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DeviceInterfaceDetailData
        {
            internal int cbSize;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            internal string DevicePath;
        }

        /// <summary>
        /// USB_NODE_CONNECTION_NAME: parentName is the port, nextWrapper the name of the hub on it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        internal struct Page
        {
            internal uint parentName;
            internal uint actualLength;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameLength)]
            internal string nextWrapper;
        }

        /// <summary>
        /// USB_NODE_CONNECTION_DRIVERKEY_NAME: parentName is the port, nextWrapper the driver key
        /// name of the device on it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        internal struct PaneAttribute
        {
            internal uint parentName;
            internal uint actualLength;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameLength)]
            internal string nextWrapper;
        }

        /// <summary>
        /// USB_NODE_INFORMATION for a hub: the node type, then the hub information.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct ConfigDesigner
        {
            internal int nodeType;
            internal HubNode lastSyncObject;
        }

        /// <summary>
        /// The hub branch of the USB_NODE_INFORMATION union.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct HubNode
        {
            internal HubInformation parentName;
        }

        /// <summary>
        /// USB_HUB_INFORMATION, up to its hub descriptor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct HubInformation
        {
            internal HubDescriptor parentName;
        }

        /// <summary>
        /// USB_HUB_DESCRIPTOR, up to bNumberOfPorts (nextWrapper).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct HubDescriptor
        {
            internal byte descriptorLength;
            internal byte descriptorType;
            internal byte nextWrapper;
        }

        /// <summary>
        /// USB_NODE_CONNECTION_INFORMATION_EX: parentName is the port, previousNode tells whether
        /// a hub is attached, timerEnabled is the connection status (0 when no device is
        /// connected), activeQuery the pipe list.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct XmlFileSettings
        {
            internal uint parentName;
            internal DeviceDescriptor deviceDescriptor;
            internal byte currentConfigurationValue;
            internal byte speed;

            [MarshalAs(UnmanagedType.U1)]
            internal bool previousNode;

            internal ushort deviceAddress;
            internal uint numberOfOpenPipes;
            internal uint timerEnabled;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            internal VectorScope[] activeQuery;
        }

        /// <summary>
        /// USB_DEVICE_DESCRIPTOR, kept only for its 18 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 18)]
        internal struct DeviceDescriptor
        {
        }

        /// <summary>
        /// USB_PIPE_INFO, kept only for its 11 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 11)]
        internal struct VectorScope
        {
        }
    }
}
