/*
 * Wraps the native D2XX driver library for FTDI USB devices behind static methods that return the
 * driver's own status codes. Each public method forwards to one P/Invoke declaration in
 * NativeMethods. Any managed exception is traced and turned into FT_OTHER_ERROR instead of
 * propagating, and an access violation also triggers the AccessViolationExceptionCaught delegate.
 * The handle-taking methods expect the handle that OpenBySerialNumber fills in, until that handle
 * is passed to Close. The enums and small holder classes mirror the values the native calls take.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using PRIRORA.Severity;

namespace PRIRORA.FtdiComms {
    public static class FtdiDriver {
        /// <summary>
        /// Status codes returned by every native call. Members after FT_OK take consecutive values
        /// 1, 2, 3 and so on, so their order must match the native numbering. The wrappers also
        /// return FT_OTHER_ERROR for a caught managed exception, so that value can come from either
        /// side.
        /// </summary>
        public enum FT_STATUS : uint {
            FT_OK = 0x00,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_NOT_SUPPORTED,
            FT_OTHER_ERROR,
            FT_DEVICE_LIST_NOT_READY,
        }

        /// <summary>
        /// Values are the literal rates in bits per second, because SetBaudRate casts the member
        /// straight to uint; FT_BAUD_9600 reaches the native call as 9600.
        /// </summary>
        public enum FT_BAUD_RATE : uint {
            FT_BAUD_300 = 300,
            FT_BAUD_600 = 600,
            FT_BAUD_1200 = 1200,
            FT_BAUD_2400 = 2400,
            FT_BAUD_4800 = 4800,
            FT_BAUD_9600 = 9600,
            FT_BAUD_14400 = 14400,
            FT_BAUD_19200 = 19200,
            FT_BAUD_38400 = 38400,
            FT_BAUD_57600 = 57600,
            FT_BAUD_115200 = 115200,
            FT_BAUD_230400 = 230400,
            FT_BAUD_460800 = 460800,
            FT_BAUD_921600 = 921600,
        }

        /// <summary>
        /// Device type reported by FT_GetDeviceInfoDetail. Members count up from 0 without explicit
        /// values, so a member inserted in the middle would shift every value after it.
        /// </summary>
        public enum FT_DEVICE : uint {
            FT_DEVICE_BM = 0,
            FT_DEVICE_AM,
            FT_DEVICE_100AX,
            FT_DEVICE_UNKNOWN,
            FT_DEVICE_2232C,
            FT_DEVICE_232R,
            FT_DEVICE_2232H,
            FT_DEVICE_4232H,
            FT_DEVICE_232H,
            FT_DEVICE_X_SERIES,
            FT_DEVICE_4222H_0,
            FT_DEVICE_4222H_1_2,
            FT_DEVICE_4222H_3,
            FT_DEVICE_4222_PROG,
            FT_DEVICE_900,
            FT_DEVICE_930,
            FT_DEVICE_UMFTPD3A,
        }

        /// <summary>
        /// Bit flags held in the Flags field of a device list node; a value of 3 means both opened
        /// and high-speed.
        /// </summary>
        [Flags]
        public enum FT_DEVICE_INFO_FLAGS : uint {
            FT_DI_FLAGS_OPENED = 0x1,
            FT_DI_FLAGS_HISPEED = 0x2,
        }

        /// <summary>
        /// These bits choose which conditions SetEventNotification signals and are also read back
        /// as the event status from GetStatus; members combine with bitwise OR.
        /// </summary>
        [Flags]
        public enum FT_EVENT_FLAGS : uint {
            FT_EVENT_RXCHAR = 1,
            FT_EVENT_MODEM_STATUS = 2,
            FT_EVENT_LINE_STATUS = 4,
        }

        /// <summary>
        /// Passed to FT_SetFlowControl after a cast to ushort, together with the Xon and Xoff bytes
        /// of DeviceFlowControl.
        /// </summary>
        public enum FT_FLOW_CONTROL : ushort {
            FT_FLOW_NONE = 0,
            FT_FLOW_RTS_CTS = 256,
            FT_FLOW_DTR_DSR = 512,
            FT_FLOW_XON_XOFF = 1024,
        }

        /// <summary>
        /// FT_PURGE_TX takes the next value, 2, so the two flags occupy separate bits and Purge's
        /// default of RX | TX is 3.
        /// </summary>
        [Flags]
        public enum FT_PURGE_FLAGS : uint {
            FT_PURGE_RX = 1,
            FT_PURGE_TX,
        }

        /// <summary>
        /// Sent as the raw byte value, so each member's value is the number of data bits.
        /// </summary>
        public enum FT_DATA_BITS : byte {
            FT_BITS_8 = 8,
            FT_BITS_7 = 7,
        }

        public enum FT_STOP_BITS : byte {
            FT_STOP_BITS_1 = 0,
            FT_STOP_BITS_2 = 2,
        }

        /// <summary>
        /// Cast to byte and sent unchanged by SetDataCharacteristics, in the same call as the word
        /// length and stop bits.
        /// </summary>
        public enum FT_PARITY : byte {
            FT_PARITY_NONE = 0,
            FT_PARITY_ODD = 1,
            FT_PARITY_EVEN = 2,
            FT_PARITY_MARK = 3,
            FT_PARITY_SPACE = 4,
        }

        /// <summary>
        /// One entry produced by GetDeviceList. The numeric fields and the handle are filled
        /// directly through ref arguments of FT_GetDeviceInfoDetail, and the two strings are
        /// decoded from byte buffers afterwards.
        /// </summary>
        public class FT_DEVICE_LIST_INFO_NODE {
            /// <summary>
            /// Sizes of the byte buffers that GetDeviceList hands to the native call for the serial
            /// number and description; each string is cut at its first NUL byte within that size.
            /// </summary>
            public const uint SerialNumberLengthMax = 16;
            public const uint DescriptionLengthMax = 64;

            public FT_DEVICE_INFO_FLAGS Flags;
            public FT_DEVICE Type;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
            /// <summary>
            /// Handle value reported by the device list query. It is not the handle that
            /// OpenBySerialNumber writes out.
            /// </summary>
            public IntPtr DeviceHandle;
        }

        /// <summary>
        /// Holds the three line settings that SetDataCharacteristics sends in a single native call,
        /// where each property is converted to its byte value.
        /// </summary>
        public class DeviceDataCharacteristics {
            FT_DATA_BITS wordLength;
            FT_STOP_BITS stopBits;
            FT_PARITY parity;

            public DeviceDataCharacteristics() {
            }

            public FT_DATA_BITS WordLength {
                get {
                    return wordLength;
                }
                set {
                    wordLength = value;
                }
            }
            public FT_STOP_BITS StopBits {
                get {
                    return stopBits;
                }
                set {
                    stopBits = value;
                }
            }
            public FT_PARITY Parity {
                get {
                    return parity;
                }
                set {
                    parity = value;
                }
            }
        }

        /// <summary>
        /// Holds the flow-control mode and the XON and XOFF characters that SetFlowControl sends in
        /// a single native call.
        /// </summary>
        public class DeviceFlowControl {
            FT_FLOW_CONTROL flowControl;
            byte xon;
            byte xoff;

            public DeviceFlowControl() {
            }

            public FT_FLOW_CONTROL FlowControl {
                get {
                    return flowControl;
                }
                set {
                    flowControl = value;
                }
            }
            public byte Xon {
                get {
                    return xon;
                }
                set {
                    xon = value;
                }
            }
            public byte Xoff {
                get {
                    return xoff;
                }
                set {
                    xoff = value;
                }
            }

            /// <summary>
            /// The bytes are printed in hex without padding: for FT_FLOW_XON_XOFF with Xon 17 and
            /// Xoff 19 this gives "FlowControl: FT_FLOW_XON_XOFF Xon 11 Xoff 13".
            /// </summary>
            public override string ToString() {
                return String.Format("FlowControl: {0} Xon {1:X} Xoff {2:X}", FlowControl, Xon, Xoff);
            }
        }

        /// <summary>
        /// A public static delegate field rather than an event, so any code can assign or replace
        /// it. Each wrapper invokes it once, with a null sender and EventArgs.Empty, after it
        /// catches an AccessViolationException.
        /// </summary>
        public static EventHandler AccessViolationExceptionCaught;

        /// <summary>
        /// File name that LibraryPath looks for in the system folder; the DllImport attributes name
        /// the same file with their own literal.
        /// </summary>
        const string LibraryName = "FTD2XX.DLL";
        /// <summary>
        /// Shared trace source for all wrappers. Managed exceptions are logged as errors, while
        /// skipped device entries and failed string conversions are logged as warnings.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FtdiDriver");

        // Lock object for thread synchronization when reading and writing using the driver.
        static readonly Object driverLock = new Object();

        /// <summary>
        /// One P/Invoke declaration per native function. Each returns the driver status and writes
        /// its outputs through ref parameters. Byte arrays are passed so that the native side reads
        /// or fills the caller's buffer in place.
        /// </summary>
        static class NativeMethods {
            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_GetDriverVersion(IntPtr handle, ref uint driverVersion);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_GetLibraryVersion(ref uint libraryVersion);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_CreateDeviceInfoList(ref uint numDevices);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_GetDeviceInfoDetail(UInt32 index, ref FT_DEVICE_INFO_FLAGS flags, ref FT_DEVICE type, ref uint id, ref uint locId, byte[] serialNumber, byte[] description, ref IntPtr handle);

            /// <summary>
            /// The serial number string is marshalled with the default ANSI character set. The
            /// open-by-serial-number flag tells the driver how to interpret it.
            /// </summary>
            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_OpenEx(string serialNumber, OpenExFlags flags, ref IntPtr handle);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_Close(IntPtr handle);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_Read(IntPtr handle, byte[] buffer, uint bytesToRead, ref uint bytesRead);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_Write(IntPtr handle, byte[] buffer, uint bytesToWrite, ref uint bytesWritten);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_SetBaudRate(IntPtr handle, uint baudRate);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_SetDataCharacteristics(IntPtr handle, byte wordLength, byte stopBits, byte parity);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_SetFlowControl(IntPtr handle, UInt16 flowControl, byte xon, byte xoff);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_SetTimeouts(IntPtr handle, uint readTimeout, uint writeTimeout);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_SetLatencyTimer(IntPtr handle, byte latency);

            /// <summary>
            /// Takes a SafeHandle so that the wait handle stays alive and valid for the duration of
            /// the call.
            /// </summary>
            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_SetEventNotification(IntPtr handle, FT_EVENT_FLAGS eventMask, System.Runtime.InteropServices.SafeHandle eventHandle);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_Purge(IntPtr handle, FT_PURGE_FLAGS purgeMask);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_GetQueueStatus(IntPtr handle, ref uint rxBytes);

            [DllImport("FTD2XX.DLL")]
            internal static extern FT_STATUS FT_GetStatus(IntPtr handle, ref uint rxBytes, ref uint txBytes, ref FT_EVENT_FLAGS eventStatus);
        }

        /// <summary>
        /// Only the open-by-serial-number mode is declared, and OpenBySerialNumber always passes
        /// it.
        /// </summary>
        [Flags]
        enum OpenExFlags : uint {
            FT_OPEN_BY_SERIAL_NUMBER = 0x00000001,
        }

        /// <summary>
        /// Combines the folder from Environment.SpecialFolder.System with the library file name.
        /// </summary>
        static string LibraryPath {
            get {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), LibraryName);
            }
        }

        /// <summary>
        /// Checks only that a file exists at LibraryPath and does not load it. A true result
        /// therefore does not show that the native calls will work, and the DllImport lookup
        /// follows the normal DLL search path rather than this property.
        /// </summary>
        public static bool LibraryIsPresent {
            get {
                return File.Exists(LibraryPath);
            }
        }

        /// <summary>
        /// Retrieves the D2XX driver version number.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS GetDriverVersion(IntPtr deviceHandle, ref uint driverVersion) {
            // The two attributes above let this catch block receive an access violation raised in
            // native code, which the runtime would otherwise not deliver to managed handlers.
            // Every wrapper below follows the same pattern: try the native call, trace any
            // exception, notify on an access violation, and return FT_OTHER_ERROR.
            try {
                // When an exception is caught, this method does not itself change driverVersion,
                // so callers should check the returned status before using the value.
                return NativeMethods.FT_GetDriverVersion(deviceHandle, ref driverVersion);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("FT_GetDriverVersion failed with {0}", e));
                // Only access violations raise the notification; other exceptions are just traced.
                // The null check avoids invoking an unassigned delegate.
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Retrieves the D2XX library version number.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS GetLibraryVersion(ref uint libraryVersion) {
            try {
                return NativeMethods.FT_GetLibraryVersion(ref libraryVersion);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("GetLibraryVersion failed with {0}", e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Rebuilds deviceInfos from the driver's device list: the list is cleared, the native list
        /// is created to get a count, then each index is queried and decoded. Entries whose query
        /// fails, or whose serial number decodes to empty or null, are skipped with a warning. The
        /// method still returns the creation status, so FT_OK can come with fewer entries than
        /// devices. With three devices and a failing second query, the list holds two nodes and
        /// FT_OK is returned.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS GetDeviceList(List<FT_DEVICE_LIST_INFO_NODE> deviceInfos) {
            try {
                // Cleared before the lock and before any native call. On a failure the list is
                // therefore empty or holds only the entries added so far. A null list throws here
                // and yields FT_OTHER_ERROR.
                deviceInfos.Clear();

                // Minimize mangling of libftd2xx.dll native code in multi-threaded environment.
                lock (driverLock) {
                    // The count and the indices queried below come from the same creation call.
                    // Holding the lock keeps another GetDeviceList call from rebuilding the native
                    // list between them.
                    UInt32 numDevs = 0;
                    FT_STATUS status = NativeMethods.FT_CreateDeviceInfoList(ref numDevs);

                    if (FT_STATUS.FT_OK != status) {
                        traceSource.TraceEvent(TraceEventType.Warning, 0, string.Format("Failed to get create device info list with {0}", status));
                        return status;
                    }

                    // With zero devices the buffers and loop are skipped, and FT_OK is returned
                    // with an empty list.
                    if (numDevs > 0) {
                        // Both buffers are allocated once and reused for every index, and the
                        // native query for each index writes into them.
                        byte[] serialNumberBuf = new byte[FT_DEVICE_LIST_INFO_NODE.SerialNumberLengthMax];
                        byte[] descriptionBuf = new byte[FT_DEVICE_LIST_INFO_NODE.DescriptionLengthMax];

                        for (UInt32 iDev = 0; iDev < numDevs; iDev++) {
                            // A fresh node for each index lets its fields be passed by ref
                            // straight into the native call.
                            FT_DEVICE_LIST_INFO_NODE ftdNode = new FT_DEVICE_LIST_INFO_NODE();
                            FT_STATUS detailStatus = NativeMethods.FT_GetDeviceInfoDetail(iDev, ref ftdNode.Flags, ref ftdNode.Type, ref ftdNode.ID, ref ftdNode.LocId, serialNumberBuf, descriptionBuf, ref ftdNode.DeviceHandle);

                            if (FT_STATUS.FT_OK != detailStatus) {
                                traceSource.TraceEvent(TraceEventType.Warning, 0, string.Format("Failed to get device info with {0}", detailStatus));
                                continue;
                            }

                            // Decoded right after the query, before the next iteration reuses the
                            // buffer.
                            ftdNode.SerialNumber = BytesToString(serialNumberBuf);
                            // A node with no decodable serial number is left out, because
                            // OpenBySerialNumber identifies devices by that string; BytesToString
                            // returns null when decoding throws.
                            if (String.IsNullOrEmpty(ftdNode.SerialNumber)) {
                                traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to get valid device serial number");
                                continue;
                            }
                            ftdNode.Description = BytesToString(descriptionBuf);
                            deviceInfos.Add(ftdNode);
                        }
                    }
                    // Only FT_OK can reach this point, because a failed creation returned earlier.
                    // It is returned however many entries were skipped.
                    return status;
                }
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("GetDeviceList failed with {0}", e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Opens the device with the matching serial number and writes its handle into
        /// deviceHandle. That handle is what the other handle-taking wrappers, and finally Close,
        /// expect.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS OpenBySerialNumber(string serialNumber, ref IntPtr deviceHandle) {
            try {
                return NativeMethods.FT_OpenEx(serialNumber, OpenExFlags.FT_OPEN_BY_SERIAL_NUMBER, ref deviceHandle);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("OpenBySerialNumber on device with serial {0} failed with {1}", serialNumber, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Sends word length, stop bits and parity in one call. A null ddc throws inside the try
        /// and returns FT_OTHER_ERROR without reaching the native code.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS SetDataCharacteristics(IntPtr deviceHandle, DeviceDataCharacteristics ddc) {
            try {
                // Each enum is cast to its byte value, so FT_BITS_7, FT_STOP_BITS_1 and
                // FT_PARITY_EVEN go out as 7, 0 and 2.
                return NativeMethods.FT_SetDataCharacteristics(deviceHandle, (byte)ddc.WordLength, (byte)ddc.StopBits, (byte)ddc.Parity);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("SetDataCharacteristics on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Sends the flow-control mode with the XON and XOFF characters. A null argument throws
        /// inside the try and yields FT_OTHER_ERROR.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS SetFlowControl(IntPtr deviceHandle, DeviceFlowControl deviceFlowControl) {
            try {
                // The mode is cast to ushort, so FT_FLOW_RTS_CTS is sent as 256 (0x100).
                return NativeMethods.FT_SetFlowControl(deviceHandle, (ushort)deviceFlowControl.FlowControl, deviceFlowControl.Xon, deviceFlowControl.Xoff);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("SetFlowControl on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// The enum type limits callers to the listed rates by default, but any uint cast to
        /// FT_BAUD_RATE is passed through unchanged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS SetBaudRate(IntPtr deviceHandle, FT_BAUD_RATE baudRate) {
            try {
                return NativeMethods.FT_SetBaudRate(deviceHandle, (uint)baudRate);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("SetBaudRate on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Both timeout values are passed through unchanged; this wrapper applies no range check.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS SetTimeouts(IntPtr deviceHandle, UInt32 readTimeoutMs, UInt32 writeTimeoutMs) {
            try {
                return NativeMethods.FT_SetTimeouts(deviceHandle, readTimeoutMs, writeTimeoutMs);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("SetTimeouts on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// The latency is a byte, so the largest value a caller can pass is 255; it is forwarded
        /// unchanged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS SetLatencyTimer(IntPtr deviceHandle, byte latencyMs) {
            try {
                return NativeMethods.FT_SetLatencyTimer(deviceHandle, latencyMs);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("SetLatencyTimer on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Registers eventHandle to be signalled for the conditions in eventFlags. Its
        /// SafeWaitHandle is passed so the native side gets the underlying OS handle. A null
        /// eventHandle throws inside the try and yields FT_OTHER_ERROR without reaching the native
        /// code.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS SetEventNotification(IntPtr deviceHandle, FT_EVENT_FLAGS eventFlags, EventWaitHandle eventHandle) {
            try {
                return NativeMethods.FT_SetEventNotification(deviceHandle, eventFlags, eventHandle.SafeWaitHandle);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("SetEventNotification on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// When the caller names no flags, the default argument of RX | TX (value 3) clears both
        /// queues.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS Purge(IntPtr deviceHandle, FT_PURGE_FLAGS purgeFlags = FT_PURGE_FLAGS.FT_PURGE_RX | FT_PURGE_FLAGS.FT_PURGE_TX) {
            try {
                return NativeMethods.FT_Purge(deviceHandle, purgeFlags);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Purge on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Releases the handle obtained from OpenBySerialNumber; after this call the handle should
        /// not be passed to the other wrappers.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS Close(IntPtr deviceHandle) {
            try {
                return NativeMethods.FT_Close(deviceHandle);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Close on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// dataBuffer must hold at least numBytesToRead bytes, because the native code writes up to
        /// that many into it. numBytesRead reports how many bytes arrived, and callers should use
        /// that count rather than assume the request was filled.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS Read(IntPtr deviceHandle, byte[] dataBuffer, UInt32 numBytesToRead, ref UInt32 numBytesRead) {
            try {
                return NativeMethods.FT_Read(deviceHandle, dataBuffer, numBytesToRead, ref numBytesRead);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Read on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// numBytesToWrite must not exceed the length of dataBuffer, because the native code reads
        /// that many bytes from it. numBytesWritten reports how many bytes were accepted.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS Write(IntPtr deviceHandle, byte[] dataBuffer, UInt32 numBytesToWrite, ref UInt32 numBytesWritten) {
            try {
                return NativeMethods.FT_Write(deviceHandle, dataBuffer, numBytesToWrite, ref numBytesWritten);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Write on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Reports the receive queue length through FT_GetQueueStatus, which a caller can use to
        /// size the next Read.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS GetRxBytesAvailable(IntPtr deviceHandle, ref UInt32 numBytesAvailable) {
            try {
                return NativeMethods.FT_GetQueueStatus(deviceHandle, ref numBytesAvailable);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("GetRxBytesAvailable on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// A single native call fills both queue lengths and the pending event flags, which can be
        /// tested against the FT_EVENT_FLAGS members.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static FT_STATUS GetStatus(IntPtr deviceHandle, ref UInt32 amountInRxQueue, ref UInt32 amountInTxQueue, ref FT_EVENT_FLAGS eventStatus) {
            try {
                return NativeMethods.FT_GetStatus(deviceHandle, ref amountInRxQueue, ref amountInTxQueue, ref eventStatus);
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("GetStatus on device with handle {0} failed with {1}", deviceHandle, e));
                if (e is AccessViolationException && AccessViolationExceptionCaught != null) {
                    AccessViolationExceptionCaught(null, EventArgs.Empty);
                }

                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Turns a NUL-padded native buffer into a string by decoding the whole buffer as ASCII and
        /// then cutting it at the first NUL. Bytes 'A', 'B', 0, 'C' give "AB". An all-NUL buffer
        /// gives an empty string, and a buffer with no NUL keeps its full length.
        /// </summary>
        static string BytesToString(byte[] bytes) {
            try {
                // Encoding.ASCII replaces bytes above 127 with '?' instead of throwing.
                string result = Encoding.ASCII.GetString(bytes);
                int length = result.IndexOf("\0", StringComparison.Ordinal);
                if (length != -1) {
                    result = result.Substring(0, length);
                }
                return result;
            } catch (Exception ex) {
                traceSource.TraceEvent(TraceEventType.Warning, 0, string.Format("Could not convert bytes to string with {0}", ex));
                // A null result signals a failed conversion. GetDeviceList treats a null serial
                // number like an empty one and skips the device, but keeps a null description as
                // it is.
                return null;
            }
        }
    }
}
