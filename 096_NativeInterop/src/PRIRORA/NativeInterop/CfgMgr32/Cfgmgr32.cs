/*
 * Finds the location string of a device, given its device interface path, by querying the Windows
 * Configuration Manager through P/Invoke. GetLocationFromDevicePath turns the path into a device
 * instance ID. It then enumerates every registered USB device interface, live or not. For each USB
 * device that has a location property, it walks that device's node subtree looking for the target
 * ID. Every property read uses the same two-call pattern: probe with a null buffer to get the byte
 * size, allocate, then read. Any failure along the way ends as null or an empty result rather than
 * an exception.
 */
using System.Runtime.InteropServices;
using System;
using System.Text;

namespace PRIRORA.NativeInterop.CfgMgr32
{
    public static class Cfgmgr32
    {
        /* CM_Get_Device_Interface_List flags. */
        internal const uint CM_GET_DEVICE_INTERFACE_LIST_PRESENT = 0x00000000;  // only currently 'live' device interfaces
        internal const uint CM_GET_DEVICE_INTERFACE_LIST_ALL_DEVICES = 0x00000001;  // all registered device interfaces, live or not
        /// <summary>
        /// Mask of all defined flag bits for interface-list calls; it equals ALL_DEVICES because
        /// PRESENT is zero.
        /// </summary>
        internal const uint CM_GET_DEVICE_INTERFACE_LIST_BITS = 0x00000001;

        /* CM_Locate_DevNode flags */
        internal const uint CM_LOCATE_DEVNODE_NORMAL = 0x00000000;     // locate current healthy device instance
        internal const uint CM_LOCATE_DEVNODE_PHANTOM = 0x00000001;     // locate phantom device instance
        internal const uint CM_LOCATE_DEVNODE_CANCELREMOVE = 0x00000002;     // locate current pending delete device instance
        internal const uint CM_LOCATE_DEVNODE_NOVALIDATION = 0x00000004;     // locate instance regardless of condition
        /// <summary>
        /// The three defined locate flags combined: 1 | 2 | 4 = 7.
        /// </summary>
        internal const uint CM_LOCATE_DEVNODE_BITS = 0x00000007;     // ** bits 31- 4: reserved (must be 0)

        /* CM_Locate_DevInst flags */
        internal const uint CM_LOCATE_DEVINST_NORMAL = CM_LOCATE_DEVNODE_NORMAL;
        /// <summary>
        /// The DEVINST names alias the DEVNODE values one-for-one, so either set can be passed to
        /// CM_Locate_DevNode.
        /// </summary>
        internal const uint CM_LOCATE_DEVINST_PHANTOM = CM_LOCATE_DEVNODE_PHANTOM;
        internal const uint CM_LOCATE_DEVINST_CANCELREMOVE = CM_LOCATE_DEVNODE_CANCELREMOVE;
        internal const uint CM_LOCATE_DEVINST_NOVALIDATION = CM_LOCATE_DEVNODE_NOVALIDATION;
        internal const uint CM_LOCATE_DEVINST_BITS = CM_LOCATE_DEVNODE_BITS;

        /* Configuration Manger Return Codes */
        internal const uint CR_SUCCESS = 0x00000000;
        internal const uint CR_DEFAULT = 0x00000001;
        internal const uint CR_OUT_OF_MEMORY = 0x00000002;
        internal const uint CR_INVALID_POINTER = 0x00000003;
        internal const uint CR_INVALID_FLAG = 0x00000004;
        internal const uint CR_INVALID_DEVNODE = 0x00000005;
        /// <summary>
        /// Several DEVINST return codes alias the DEVNODE code of the same value, so comparing
        /// against either name matches the same result.
        /// </summary>
        internal const uint CR_INVALID_DEVINST = CR_INVALID_DEVNODE;
        internal const uint CR_INVALID_RES_DES = 0x00000006;
        internal const uint CR_INVALID_LOG_CONF = 0x00000007;
        internal const uint CR_INVALID_ARBITRATOR = 0x00000008;
        internal const uint CR_INVALID_NODELIST = 0x00000009;
        internal const uint CR_DEVNODE_HAS_REQS = 0x0000000A;
        internal const uint CR_DEVINST_HAS_REQS = CR_DEVNODE_HAS_REQS;
        internal const uint CR_INVALID_RESOURCEID = 0x0000000B;
        internal const uint CR_DLVXD_NOT_FOUND = 0x0000000C;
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
        internal const uint CR_NOT_SYSTEM_VM = 0x00000016;
        internal const uint CR_REMOVE_VETOED = 0x00000017;
        internal const uint CR_APM_VETOED = 0x00000018;
        internal const uint CR_INVALID_LOAD_TYPE = 0x00000019;
        /// <summary>
        /// The size probes in GetDeviceInstanceId and GetDevicePropertyString treat this code as
        /// the expected answer, not as an error.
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
        internal const uint CR_INVALID_MACHINENAME = 0x0000002F;
        internal const uint CR_REMOTE_COMM_FAILURE = 0x00000030;
        internal const uint CR_MACHINE_UNAVAILABLE = 0x00000031;
        internal const uint CR_NO_CM_SERVICES = 0x00000032;
        internal const uint CR_ACCESS_DENIED = 0x00000033;
        internal const uint CR_CALL_NOT_IMPLEMENTED = 0x00000034;
        internal const uint CR_INVALID_PROPERTY = 0x00000035;
        internal const uint CR_DEVICE_INTERFACE_ACTIVE = 0x00000036;
        internal const uint CR_NO_SUCH_DEVICE_INTERFACE = 0x00000037;
        internal const uint CR_INVALID_REFERENCE_STRING = 0x00000038;
        internal const uint CR_INVALID_CONFLICT_LIST = 0x00000039;
        internal const uint CR_INVALID_INDEX = 0x0000003A;
        internal const uint CR_INVALID_STRUCTURE_SIZE = 0x0000003B;
        /// <summary>
        /// One past the highest code, so 0x3C = 60 codes numbered 0 through 0x3B.
        /// </summary>
        internal const uint NUM_CR_RESULTS = 0x0000003C;

        /// <summary>
        /// Returns the interface path of every registered USB device interface, live or not,
        /// because ALL_DEVICES is passed to both calls. If the fill call reports CR_BUFFER_SMALL,
        /// the loop asks for the size again and retries with a larger buffer. Any other failure
        /// yields an empty array.
        /// </summary>
        static string[] GetUsbDeviceInterfaceInstanceNames()
        {
            uint CR;
            // Starts empty; each pass resizes it to the latest reported length before it is
            // filled.
            char[] buffer = new char[0];
            do
            {
                // Copied into a local because the native calls take the GUID by ref.
                Guid usbDeviceInterfaceClassGuid = Usbiodef.GUID_DEVINTERFACE_USB_DEVICE;

                uint bufferLength;
                // The reported length counts characters, not bytes, which matches the char[]
                // buffer passed to the fill call.
                CR = NativeMethods.CM_Get_Device_Interface_List_Size(out bufferLength, ref usbDeviceInterfaceClassGuid, null, CM_GET_DEVICE_INTERFACE_LIST_ALL_DEVICES);
                // Breaking out leaves CR holding the failure code, so the check after the loop
                // returns an empty array.
                if (CR != CR_SUCCESS) break;

                // Earlier contents do not matter; the next call overwrites the buffer.
                Array.Resize(ref buffer, (int)bufferLength);
                CR = NativeMethods.CM_Get_Device_Interface_List(ref usbDeviceInterfaceClassGuid, null, buffer, bufferLength, CM_GET_DEVICE_INTERFACE_LIST_ALL_DEVICES);
            } while (CR == CR_BUFFER_SMALL);
            if (CR != CR_SUCCESS)
                return Array.Empty<string>();

            // The buffer is a multi-string: each path ends in a null and an extra null ends the
            // list. For example, "A\0B\0\0" splits to ["A", "B"]. RemoveEmptyEntries drops the
            // empty pieces left by the terminators, so an empty list gives an empty array.
            return (new string(buffer)).Split(new char[1] {'\0'}, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Returns the location of the first enumerated USB device whose descendants include the
        /// device behind devicePath. Returns null if the path's instance ID can't be read or no USB
        /// device matches. Each call enumerates all USB interfaces again and may walk many
        /// subtrees.
        /// </summary>
        public static string GetLocationFromDevicePath(string devicePath)
        {
            string deviceInstanceId = GetDeviceInstanceId(devicePath);
            if (deviceInstanceId == null)
                return null;

            string[] instanceNames = GetUsbDeviceInterfaceInstanceNames();
            foreach (var instanceName in instanceNames)
            {
                // Each USB interface path is mapped to its owning device's instance ID, the form
                // CM_Locate_DevNode accepts.
                string deviceId = GetDeviceInstanceId(instanceName);
                if (!string.IsNullOrEmpty(deviceId))
                {
                    uint deviceInstanceHandle;
                    // The PHANTOM flag lets a handle be obtained for non-present devices as well,
                    // in line with the ALL_DEVICES enumeration above.
                    if (NativeMethods.CM_Locate_DevNode(out deviceInstanceHandle, deviceId, CM_LOCATE_DEVNODE_PHANTOM) == CR_SUCCESS)
                    {
                        // The decoded string can carry the property's terminating null, so it is
                        // trimmed. The ?. keeps a missing property as null.
                        string location = GetDevicePropertyString(deviceInstanceHandle, Devpkey.DEVPKEY_Device_LocationInfo)?.Trim(new char[] { '\0' });

                        // USB devices without a location are skipped before the costlier subtree
                        // walk.
                        if (!string.IsNullOrEmpty(location))
                        {
                            // Only the USB device's descendants are compared against the target,
                            // not the USB device itself.
                            if (SearchChildren(deviceInstanceHandle, deviceInstanceId))
                            {
                                // Found!  Return the location string.
                                return location;
                            }
                        }
                    }
                }
            }

            // Not found.
            return null;
        }

        /// <summary>
        /// Depth-first, pre-order search below a node. It takes the first child with CM_Get_Child
        /// and then follows the sibling chain with CM_Get_Sibling. Each node is compared against
        /// the target and then searched recursively, so recursion depth equals tree depth. Returns
        /// false when the node has no children or nothing below it matches.
        /// </summary>
        static bool SearchChildren(uint deviceInstanceHandle, string targetDeviceInstanceId)
        {
            // Initialised because it is passed by ref.
            uint childDeviceInstanceHandle = 0;
            uint CR;
            CR = NativeMethods.CM_Get_Child(ref childDeviceInstanceHandle, deviceInstanceHandle, 0);
            if (CR == CR_SUCCESS)
            {
                // Found the first child.
                string childDeviceId = GetDevicePropertyString(childDeviceInstanceHandle, Devpkey.DEVPKEY_Device_InstanceId);
                // Both IDs are decoded the same way from the full returned byte count, so any
                // trailing null appears on both sides and does not spoil equality. The comparison
                // ignores case, and a null childDeviceId simply compares unequal.
                if (targetDeviceInstanceId.Equals(childDeviceId, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                // The child's own subtree is searched before its siblings, which makes the walk
                // depth-first.
                if (SearchChildren(childDeviceInstanceHandle, targetDeviceInstanceId))
                {
                    return true;
                }

                uint siblingDeviceInstanceHandle = 0;
                // Advanced to each sibling found, so the next CM_Get_Sibling call moves along the
                // chain. The loop ends when that call stops returning CR_SUCCESS.
                uint previousDeviceInstanceHandle = childDeviceInstanceHandle;
                while (NativeMethods.CM_Get_Sibling(ref siblingDeviceInstanceHandle, previousDeviceInstanceHandle, 0) == CR_SUCCESS)
                {
                    // Found sibling.
                    previousDeviceInstanceHandle = siblingDeviceInstanceHandle;
                    childDeviceId = GetDevicePropertyString(siblingDeviceInstanceHandle, Devpkey.DEVPKEY_Device_InstanceId);
                    if (targetDeviceInstanceId.Equals(childDeviceId, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    // By this point previousDeviceInstanceHandle holds the sibling just examined,
                    // so this recursion searches that sibling's subtree.
                    if (SearchChildren(previousDeviceInstanceHandle, targetDeviceInstanceId))
                    {
                        return true;
                    }
                }
            }

            //no children or siblings found.
            return false;
        }

        /// <summary>
        /// Reads the instance ID of the device that owns an interface path. The first call passes a
        /// null buffer and size 0 and must report CR_BUFFER_SMALL along with the needed byte count.
        /// The second call fills a buffer of exactly that size. Returns null on any other result or
        /// if the property is not string-typed.
        /// </summary>
        static string GetDeviceInstanceId(string deviceInterfaceInstanceName)
        {
            DevPropDef.DEVPROPKEY propertyKey = Devpkey.DEVPKEY_Device_InstanceId;
            const uint deviceInterfacePropertyBufferSize = 0;
            uint propertyType = 0;
            uint propertyBufferSize = deviceInterfacePropertyBufferSize;
            uint CR;
            CR = NativeMethods.CM_Get_Device_Interface_Property(deviceInterfaceInstanceName, ref propertyKey, ref propertyType, null, ref propertyBufferSize, 0);
            // Any other code, including CR_SUCCESS on a zero-size probe, means no usable property,
            // so null is returned.
            if (CR != CR_BUFFER_SMALL)
                return null;

            byte[] buffer = new byte[propertyBufferSize];
            CR = NativeMethods.CM_Get_Device_Interface_Property(deviceInterfaceInstanceName, ref propertyKey, ref propertyType, buffer, ref propertyBufferSize, 0);
            if (CR != CR_SUCCESS)
                return null;

            if (propertyType != 0x12)   // DEVPROP_TYPE_STRING
                return null;

            // UTF-16 decoding of the full byte count; for example, 10 bytes become 5 characters,
            // including any terminating null, which stays in the result.
            return System.Text.Encoding.Unicode.GetString(buffer, 0, (int)propertyBufferSize);
        }

        /// <summary>
        /// The same two-call pattern as GetDeviceInstanceId, but for a device node handle and any
        /// property key. Returns null unless the property exists and is string-typed.
        /// </summary>
        static string GetDevicePropertyString(uint deviceInstanceHandle, DevPropDef.DEVPROPKEY propertyKey)
        {
            uint flags = 0;
            uint propertyType = 0;
            uint propertyBufferSize = 0;
            uint CR;
            CR = NativeMethods.CM_Get_DevNode_Property(deviceInstanceHandle, ref propertyKey, ref propertyType, null, ref propertyBufferSize, flags);
            if (CR != CR_BUFFER_SMALL)
                return null;

            byte[] buffer = new byte[propertyBufferSize];
            CR = NativeMethods.CM_Get_DevNode_Property(deviceInstanceHandle, ref propertyKey, ref propertyType, buffer, ref propertyBufferSize, flags);
            if (CR != CR_SUCCESS)
                return null;

            if (propertyType != 0x12)   // DEVPROP_TYPE_STRING
                return null;

            return System.Text.Encoding.Unicode.GetString(buffer, 0, (int)propertyBufferSize);
        }

        /// <summary>
        /// Raw CfgMgr32 entry points, each returning a CR_ code. The declarations that take strings
        /// use CharSet.Unicode, so strings and the char[] buffer marshal as UTF-16. CM_Get_Child
        /// and CM_Get_Sibling take only handles.
        /// </summary>
        internal static class NativeMethods
        {
            /* CM_Locate_DevNode routines.  */
            [DllImport("CfgMgr32.dll", CharSet = CharSet.Unicode)]
            internal static extern uint CM_Locate_DevNode(out uint devInst, string deviceID, uint flags);

            /* CM_Get_Device_Interface_List routine */
            [DllImport("CfgMgr32.dll", CharSet = CharSet.Unicode)]
            internal static extern uint CM_Get_Device_Interface_List_Size(out uint size, ref Guid interfaceClassGuid, string deviceID, uint flags);

            /* CM_Get_Device_Interface_List routines */
            [DllImport("CfgMgr32.dll", CharSet = CharSet.Unicode)]
            internal static extern uint CM_Get_Device_Interface_List(ref Guid interfaceClassGuid, string deviceID, char[] buffer, uint bufferLength, uint flags);

            /* CM_Get_Device_Interface_Property routine */
            [DllImport("CfgMgr32.dll", CharSet = CharSet.Unicode)]
            internal static extern uint CM_Get_Device_Interface_Property(string pszDeviceInterface, ref DevPropDef.DEVPROPKEY propertyKey, ref uint propertyType, byte[] propertyBuffer, ref uint propertyBufferSize, uint ulFlags);

            /* CM_Get_DevNode_Property routine */
            [DllImport("CfgMgr32.dll", CharSet = CharSet.Unicode)]
            internal static extern uint CM_Get_DevNode_Property(uint dnDevInst, ref DevPropDef.DEVPROPKEY propertyKey, ref uint propertyType, byte[] propertyBuffer, ref uint propertyBufferSize, uint ulFlags);

            /* CM_Get_Child routine */
            [DllImport("CfgMgr32.dll")]
            internal static extern uint CM_Get_Child(ref uint pdnDevInst, uint dnDevInst, uint ulFlags);

            /* CM_Get_Sibling routine */
            [DllImport("CfgMgr32.dll")]
            internal static extern uint CM_Get_Sibling(ref uint pdnDevInst, uint dnDevInst, uint ulFlags);
        }
    }
}
