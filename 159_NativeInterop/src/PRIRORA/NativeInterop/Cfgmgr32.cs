/*
 * Wraps Configuration Manager (CfgMgr32) calls that list USB device interfaces, turn an interface
 * path into its device instance ID and read string properties of device nodes.
 * GetLocationFromDevicePath ties these together. It resolves the target path to an instance ID.
 * Then, for each USB device interface, it locates the device node, reads that node's location info
 * and walks its descendants for a node whose instance ID matches. Results are checked against the
 * CR_ constants below, and failures are reported through PriroraAssert or console messages. Only
 * constants are held at class level, so nothing carries over between calls.
 */
using PRIRORA.UtilsLib;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PRIRORA.NativeInterop
{
    public static class Cfgmgr32
    {
        /// <summary>
        /// Max Device Instance Id length, including NULL terminator.
        /// </summary>
        internal const uint MAX_DEVICE_ID_LEN = 200;

        /// <summary>
        /// Flags for CM_Get_Device_Interface_List & CM_Get_Device_Interface_List_Size
        /// </summary>
        internal const uint CM_GET_DEVICE_INTERFACE_LIST_PRESENT = 0x00000000;    //  only currently 'live' device interfaces
        internal const uint CM_GET_DEVICE_INTERFACE_LIST_ALL_DEVICES = 0x00000001;  // all registered device interfaces, live or not
        /// <summary>
        /// This is the list flag passed below; its value 1 equals ALL_DEVICES, so interfaces that
        /// are registered but not live are listed too.
        /// </summary>
        internal const uint CM_GET_DEVICE_INTERFACE_LIST_BITS = 0x00000001;

        /// <summary>
        /// Flags for CM_Locate_DevNode
        /// </summary>
        internal const uint CM_LOCATE_DEVNODE_NORMAL = 0x00000000;  //  only 'live' device instances
        internal const uint CM_LOCATE_DEVNODE_PHANTOM = 0x00000001; // 'live' or placeholder device instances
        internal const uint CM_LOCATE_DEVNODE_CANCELREMOVE = 0x00000002; // only 'ready to be removed' device instances
        internal const uint CM_LOCATE_DEVNODE_NOVALIDATION = 0x00000004; // don't validate

        /// <summary>
        /// Mask of every valid locate flag: 0x1 | 0x2 | 0x4 = 0x7.
        /// </summary>
        internal const uint CM_LOCATE_DEVNODE_BITS = 0x00000007;

        /// <summary>
        /// Flags for CM_Locate_DevNode
        /// </summary>
        internal const uint CM_LOCATE_DEVINST_NORMAL = 0x00000000;  //  only 'live' device instances
        internal const uint CM_LOCATE_DEVINST_PHANTOM = 0x00000001; // 'live' or placeholder device instances
        internal const uint CM_LOCATE_DEVINST_CANCELREMOVE = 0x00000002; // only 'ready to be removed' device instances
        internal const uint CM_LOCATE_DEVINST_NOVALIDATION = 0x00000004; // don't validate

        /// <summary>
        /// Same 0x7 mask under the DEVINST naming; both flag sets carry identical values.
        /// </summary>
        internal const uint CM_LOCATE_DEVINST_BITS = 0x00000007;

        // CONFIGRET - Configuration Manager Return values.
        internal const uint CR_SUCCESS = 0x00000000;
        internal const uint CR_DEFAULT = 0x00000001;
        internal const uint CR_OUT_OF_MEMORY = 0x00000002;
        internal const uint CR_INVALID_POINTER = 0x00000003;
        internal const uint CR_INVALID_FLAG = 0x00000004;
        internal const uint CR_INVALID_DEVNODE = 0x00000005;
        /// <summary>
        /// The DEVINST-named codes are aliases of the DEVNODE codes, not separate values.
        /// </summary>
        internal const uint CR_INVALID_DEVINST = CR_INVALID_DEVNODE;
        internal const uint CR_INVALID_RES_DES = 0x00000006;
        internal const uint CR_INVALID_LOG_CONF = 0x00000007;
        internal const uint CR_INVALID_ARBITRATOR = 0x00000008;
        internal const uint CR_INVALID_NODELIST = 0x00000009;
        internal const uint CR_DEVNODE_HAS_REQS = 0x0000000A;
        internal const uint CR_DEVINST_HAS_REQS = CR_DEVNODE_HAS_REQS;
        internal const uint CR_INVALID_RESOURCEID = 0x0000000B;
        internal const uint CR_DLVXD_NOT_FOUND = 0x0000000C;   // WIN 95 ONLY
        internal const uint CR_NO_SUCH_DEVNODE = 0x0000000D;
        internal const uint CR_NO_SUCH_DEVINST = CR_NO_SUCH_DEVNODE;
        internal const uint CR_NO_MORE_LOG_CONF = 0x0000000E;
        internal const uint CR_NO_MORE_RES_DES = 0x0000000F;
        internal const uint CR_ALREADY_SUCH_DEVNODE = 0x00000010;
        internal const uint CR_ALREADY_SUCH_DEVINST = CR_ALREADY_SUCH_DEVNODE;
        internal const uint CR_INVALID_RANGE_LIST = 0x00000011;
        internal const uint CR_INVALID_RANGE = 0x00000012;
        internal const uint CR_FAILURE = 0x00000013;
        internal const uint CR_NO_SUCH_LOGICAL_DEV = 0x00000014;
        internal const uint CR_CREATE_BLOCKED = 0x00000015;
        internal const uint CR_NOT_SYSTEM_VM = 0x00000016;   // WIN 95 ONLY
        internal const uint CR_REMOVE_VETOED = 0x00000017;
        internal const uint CR_APM_VETOED = 0x00000018;
        internal const uint CR_INVALID_LOAD_TYPE = 0x00000019;
        /// <summary>
        /// Returned when a supplied buffer is shorter than the data; the size-query patterns below
        /// depend on it.
        /// </summary>
        internal const uint CR_BUFFER_SMALL = 0x0000001A;
        internal const uint CR_NO_ARBITRATOR = 0x0000001B;
        internal const uint CR_NO_REGISTRY_HANDLE = 0x0000001C;
        internal const uint CR_REGISTRY_ERROR = 0x0000001D;
        internal const uint CR_INVALID_DEVICE_ID = 0x0000001E;
        internal const uint CR_INVALID_DATA = 0x0000001F;
        internal const uint CR_INVALID_API = 0x00000020;
        internal const uint CR_DEVLOADER_NOT_READY = 0x00000021;
        internal const uint CR_NEED_RESTART = 0x00000022;
        internal const uint CR_NO_MORE_HW_PROFILES = 0x00000023;
        internal const uint CR_DEVICE_NOT_THERE = 0x00000024;
        internal const uint CR_NO_SUCH_VALUE = 0x00000025;
        internal const uint CR_WRONG_TYPE = 0x00000026;
        internal const uint CR_INVALID_PRIORITY = 0x00000027;
        internal const uint CR_NOT_DISABLEABLE = 0x00000028;
        internal const uint CR_FREE_RESOURCES = 0x00000029;
        internal const uint CR_QUERY_VETOED = 0x0000002A;
        internal const uint CR_CANT_SHARE_IRQ = 0x0000002B;
        internal const uint CR_NO_DEPENDENT = 0x0000002C;
        internal const uint CR_SAME_RESOURCES = 0x0000002D;
        internal const uint CR_NO_SUCH_REGISTRY_KEY = 0x0000002E;
        internal const uint CR_INVALID_MACHINENAME = 0x0000002F;   // NT ONLY
        internal const uint CR_REMOTE_COMM_FAILURE = 0x00000030;   // NT ONLY
        internal const uint CR_MACHINE_UNAVAILABLE = 0x00000031;   // NT ONLY
        internal const uint CR_NO_CM_SERVICES = 0x00000032;   // NT ONLY
        internal const uint CR_ACCESS_DENIED = 0x00000033;   // NT ONLY
        internal const uint CR_CALL_NOT_IMPLEMENTED = 0x00000034;
        internal const uint CR_INVALID_PROPERTY = 0x00000035;
        internal const uint CR_DEVICE_INTERFACE_ACTIVE = 0x00000036;
        internal const uint CR_NO_SUCH_DEVICE_INTERFACE = 0x00000037;
        internal const uint CR_INVALID_REFERENCE_STRING = 0x00000038;
        internal const uint CR_INVALID_CONFLICT_LIST = 0x00000039;
        internal const uint CR_INVALID_INDEX = 0x0000003A;
        internal const uint CR_INVALID_STRUCTURE_SIZE = 0x0000003B;
        /// <summary>
        /// One past the highest code listed (0x3B), so it equals the count of defined results.
        /// </summary>
        internal const uint NUM_CR_RESULTS = 0x0000003C;

        /// <summary>
        /// Each entry point returns a CONFIGRET code directly, so SetLastError is off and callers
        /// compare the result with the CR_ constants; string arguments are marshalled as UTF-16.
        /// </summary>
        internal static class NativeMethods
        {
            [DllImport("CfgMgr32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
            internal static extern uint CM_Locate_DevNode(out uint devInst, string deviceID, uint flags);

            [DllImport("CfgMgr32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
            internal static extern uint CM_Get_Device_Interface_List_Size(out uint size, ref Guid interfaceClassGuid, [MarshalAs(UnmanagedType.LPWStr)] string deviceID, uint flags);

            /// <summary>
            /// bufferLength counts characters, matching the size from
            /// CM_Get_Device_Interface_List_Size; the buffer is filled with null-terminated strings
            /// followed by an extra null.
            /// </summary>
            [DllImport("CfgMgr32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
            internal static extern uint CM_Get_Device_Interface_List(ref Guid interfaceClassGuid, [MarshalAs(UnmanagedType.LPWStr)] string deviceID, [Out] char[] buffer, uint bufferLength, uint flags);

            /// <summary>
            /// propertyBufferSize is in bytes; a null buffer with size 0 makes the call report the
            /// needed size instead of data.
            /// </summary>
            [DllImport("CfgMgr32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
            internal static extern uint CM_Get_Device_Interface_Property([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceInterface, ref DevPropDef.DEVPROPKEY propertyKey, ref uint propertyType, [Out] byte[] propertyBuffer, ref uint propertyBufferSize, uint ulFlags);

            [DllImport("CfgMgr32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
            internal static extern uint CM_Get_DevNode_Property(uint dnDevInst, ref DevPropDef.DEVPROPKEY propertyKey, ref uint propertyType, [Out] byte[] propertyBuffer, ref uint propertyBufferSize, uint ulFlags);

            /// <summary>
            /// Both calls write the found node into the first argument and return a non-success
            /// code once there is no child or no further sibling, which is what ends the walks
            /// below.
            /// </summary>
            [DllImport("CfgMgr32.dll", SetLastError = false)]
            internal static extern uint CM_Get_Child(ref uint pdnDevInst, uint dnDevInst, uint ulFlags);

            [DllImport("CfgMgr32.dll", SetLastError = false)]
            internal static extern uint CM_Get_Sibling(ref uint pdnDevInst, uint dnDevInst, uint ulFlags);
        }

        /// <summary>
        /// Returns the paths of USB device interfaces for all devices, or null after printing a
        /// message if either call fails.
        /// </summary>
        public static string[] GetDeviceInterfaces()
        {
            uint status;
            char[] buffer = Array.Empty<char>();

            // The size is queried again on each pass because interfaces can appear between the
            // size query and the fetch, which makes the fetch return CR_BUFFER_SMALL.
            do
            {
                var usbDevice = Usbiodef.GUID_DEVINTERFACE_USB_DEVICE;

                // A null device ID asks for interfaces of every device rather than of one
                // instance.
                status = NativeMethods.CM_Get_Device_Interface_List_Size(out uint bufferLen, ref usbDevice, null, CM_GET_DEVICE_INTERFACE_LIST_BITS);
                // A failed size query leaves the loop with a nonzero status, which the check below
                // turns into null.
                if (status != 0) break;

                Array.Resize(ref buffer, (int)bufferLen);
                status = NativeMethods.CM_Get_Device_Interface_List(ref usbDevice, null, buffer, bufferLen, CM_GET_DEVICE_INTERFACE_LIST_BITS);
            }
            while (status == CR_BUFFER_SMALL);

            if (status != 0)
            {
                Console.WriteLine("failed to get interface list");
                return null;
            }

            // Splitting on nulls and dropping empty entries removes every terminator, including
            // the final double null: "A\0B\0\0" yields {"A","B"}, and an empty list gives an empty
            // array.
            return new string(buffer).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Returns the location info of the first USB device node that has a descendant matching
        /// the instance ID behind devicePath, or null if none matches.
        /// </summary>
        public static string GetLocationFromDevicePath(string devicePath)
        {
            // This ID keeps its trailing null character, as does each instance ID read below, so
            // the Equals checks compare strings of the same form.
            string PiixInstance = ConvertDevicePathtoDeviceInstance(devicePath);

            // GetDeviceInterfaces returns null on failure, which is treated as an empty list.
            foreach (string piix in GetDeviceInterfaces() ?? Array.Empty<string>())
            {
                var result = ConvertDevicePathtoDeviceInstance(piix);

                // PHANTOM also finds nodes whose device is not currently present, in line with the
                // interface list, which includes non-live interfaces.
                var ret = NativeMethods.CM_Locate_DevNode(out uint devInst, result, CM_LOCATE_DEVNODE_PHANTOM);

                PriroraAssert.Assert(ret == CR_SUCCESS, piix + " failed to locate device node");

                string location;

                // One 2048-byte buffer is reused for every property read on this node tree;
                // GetDeviceString clears it first, and a property larger than it makes the read
                // fail.
                var buffer = new byte[2048];

                if (!GetDeviceString(buffer, devInst, Devpkey.DEVPKEY_Device_LocationInfo, out location))
                {

                    PriroraAssert.Assert(false, "Failed");
                }

                // The walk only descends the first-child chain. Each pass moves to the current
                // node's first child, checks it and then all its siblings, and goes deeper only
                // through that first child. Children of the siblings are never visited.
                uint child = devInst;
                uint sibling = 0;
                while (NativeMethods.CM_Get_Child(ref sibling, child, 0) == CR_SUCCESS)
                {
                    child = sibling;

                    var instanceId = Devpkey.DEVPKEY_Device_InstanceId;

                    var ok = GetDeviceString(buffer, child, instanceId, out string proppy);
                    if (!ok)
                    {
                        // A failed read is only reported; the walk continues with the next node.
                        Console.WriteLine(string.Format(" Child Some error for {0}", instanceId));
                    }
                    else
                    {
                        if (PiixInstance.Equals(proppy, StringComparison.OrdinalIgnoreCase))
                        {
                            // The location of the USB node at the top of the walk is returned, not
                            // that of the matching descendant; Trim strips the null terminator
                            // kept from the raw buffer.
                            return location.Trim('\0');
                        }

                        // After this loop, sibling holds the last sibling found, but CM_Get_Child
                        // overwrites it before the next pass uses it.
                        sibling = 0;
                        uint sibchild = child;
                        while (NativeMethods.CM_Get_Sibling(ref sibling, sibchild, 0) == CR_SUCCESS)
                        {
                            sibchild = sibling;

                            ok = GetDeviceString(buffer, sibchild, instanceId, out proppy);
                            if (!ok)
                            {
                                Console.WriteLine(string.Format("  Sibling Some error for {0}", instanceId));
                            }
                            else if (PiixInstance.Equals(proppy, StringComparison.OrdinalIgnoreCase))
                            {
                                return location.Trim('\0');
                            }
                        }
                    }
                }
            }

            // Reached when no interface's node tree holds a matching instance ID, including when
            // the interface list is empty or could not be read.
            return null;
        }

        /// <summary>
        /// Reads the instance ID property of the interface path in two calls, first for the size
        /// and then for the data, asserting that each step succeeds.
        /// </summary>
        public static string ConvertDevicePathtoDeviceInstance(string devicePath)
        {
            uint propertyType = 0;
            uint requiredLen = 0;
            var propertyDevinstId = Devpkey.DEVPKEY_Device_InstanceId;

            // With a null buffer and size 0 the call must return CR_BUFFER_SMALL and put the
            // needed byte count into requiredLen.
            PriroraAssert.Assert(NativeMethods.CM_Get_Device_Interface_Property(devicePath, ref propertyDevinstId, ref propertyType, null, ref requiredLen, 0) == CR_BUFFER_SMALL, "Failed to get buffer size for device interface property");

            var propertyBuffer = new byte[requiredLen];
            PriroraAssert.Assert(NativeMethods.CM_Get_Device_Interface_Property(devicePath, ref propertyDevinstId, ref propertyType, propertyBuffer, ref requiredLen, 0) == CR_SUCCESS);
            // The reported type must equal the value of CR_INVALID_RANGE, the same value
            // GetDeviceString's assert message describes as the only supported string type.
            PriroraAssert.Assert(propertyType == CR_INVALID_RANGE);
            // The whole byte count is decoded, terminator included: for a 10-character ID,
            // requiredLen is 22 and the result is 11 characters ending in '\0'.
            return Encoding.Unicode.GetString(propertyBuffer, 0, (int)requiredLen);
        }


        /// <summary>
        /// Reads a string property of a device node into the caller's buffer, returning false with
        /// an empty string on any failure, such as a property too large for the buffer.
        /// </summary>
        private static bool GetDeviceString(byte[] buffer, uint devInst, DevPropDef.DEVPROPKEY propKey, out string outString)
        {
            uint propertyType = 0;
            // Passed in as the capacity in bytes; on success the call replaces it with the byte
            // count actually written, which bounds the decode below.
            var propertyBufferSize = (uint)buffer.Length;
            // Wipes whatever the previous read left in this shared buffer.
            Array.Clear(buffer, 0, buffer.Length);
            var ret = NativeMethods.CM_Get_DevNode_Property(devInst, ref propKey, ref propertyType, buffer, ref propertyBufferSize, 0);
            if (ret != CR_SUCCESS)
            {
                outString = string.Empty;
                return false;
            }
            PriroraAssert.Assert(propertyType == CR_INVALID_RANGE, "GetDeviceString only supports strings.");
            // Decodes exactly the written bytes, so the trailing null stays in the string; callers
            // trim it or compare against IDs that keep it too.
            outString = Encoding.Unicode.GetString(buffer, 0, (int)propertyBufferSize);
            return true;
        }
    }
}
