/*
 * Wraps the FTD2XX USB serial driver library in static methods that report FT_STATUS codes instead
 * of throwing. Each wrapper can time its native call through timingDiagnostics, logs any exception
 * to logContext and returns FT_OTHER_ERROR in its place; a few calls run only on Windows and
 * return FT_NOT_SUPPORTED elsewhere. Devices are found with GetDeviceList, opened by serial number
 * with OpenBySerialNumber, and the returned handle is then passed to the configuration, I/O and
 * status methods until Close releases it. Enumeration, opening and closing share one lock, while
 * the per-handle calls do not take it. On non-Windows platforms the static constructor registers
 * extra vendor and product ids before any other member of the class runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.IO;
using FTD2XX_NET;
using PRIRORA.Diagnostics.Timing;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.Communication.Ftdi
{
    using System.Collections.Generic;

    public static class FtdiDriver
    {
        /// <summary>
        /// Every warning, error and timing line written by this class goes through this one trace
        /// source, including the profiling output that OperationCompleteCallback asks for.
        /// </summary>
        private static readonly SeverityTraceSource logContext = new SeverityTraceSource( "Communication.FtdiDriver", SourceLevels.Information );
        /// <summary>
        /// Null means timing is off; StartNewDiagnosticsData and DisableDiagnosticsData swap it.
        /// Each wrapper uses "timingDiagnostics?.CreateUsingStopwatch(...)", which yields null when
        /// it is off, and a using block over null simply does nothing, so the native call runs
        /// either way.
        /// </summary>
        private static UsingStopWatchDiagnostics timingDiagnostics;
        /// <summary>
        /// Must stay a const because DllImport attributes need a compile-time value;
        /// LibraryIsPresent also builds the platform file names from it, such as "FTD2XX.dll" or
        /// "libFTD2XX.so".
        /// </summary>
        private const string LibraryName = "FTD2XX";
        
        // Surrounding device enumeration, Open and Close with a lock seems to make sense.
        private static readonly object s_syncObject = new object(  );

        #region Public Variables

        /// <summary>
        /// Private because only FT_OpenEx uses it; the wrapper always opens by serial number, and
        /// the value is cast to uint before it reaches D2xx.
        /// </summary>
        [Flags]
        private enum FT_OPEN_FLAGS : uint
        {
            FT_OPEN_BY_SERIAL_NUMBER = 0x00000001u,
            FT_OPEN_BY_DESCRIPTION = 0x00000002u,
            FT_OPEN_BY_LOCATION = 0x00000004u,
        }

        /// <summary>
        /// The low three bits match FT_OPEN_FLAGS and pick which field FT_ListDevices returns,
        /// while the high bits pick the listing mode; ListDevicesTest combines them, for example
        /// FT_OPEN_BY_SERIAL_NUMBER | FT_LIST_ALL gives 0x20000001.
        /// </summary>
        [Flags]
        public enum FT_LIST_FLAGS : uint
        {
            FT_OPEN_BY_SERIAL_NUMBER = 0x00000001u,
            FT_OPEN_BY_DESCRIPTION = 0x00000002u,
            FT_OPEN_BY_LOCATION = 0x00000004u,
            FT_LIST_NUMBER_ONLY = 0x80000000u,
            FT_LIST_BY_INDEX = 0x40000000u,
            FT_LIST_ALL = 0x20000000u,
        }

        /// <summary>
        /// Built by casting the raw uint flags from FT_GetDeviceInfoDetail; because of [Flags], a
        /// raw value of 3 prints as "FT_DI_FLAGS_OPENED, FT_DI_FLAGS_HISPEED" in
        /// FT_DEVICE_LIST_INFO_NODE.ToString.
        /// </summary>
        [Flags]
        public enum FT_DEVICE_INFO_FLAGS : uint
        {
            FT_DI_FLAGS_OPENED = 0x1,
            FT_DI_FLAGS_HISPEED = 0x2,
        }

        /// <summary>
        /// SetBaudRate casts the member straight to uint, so each member's value must be the bit
        /// rate itself; FT_BAUD_9600 is sent as 9600.
        /// </summary>
        public enum FT_BAUD_RATE : uint
        {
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
        /// Byte-backed so SetDataCharacteristics can cast it straight into the native byte
        /// argument; the number of data bits is the value sent.
        /// </summary>
        public enum FT_DATA_BITS : byte
        {
            FT_BITS_8 = 8,

            FT_BITS_7 = 7,
        }

        /// <summary>
        /// Also cast straight to a byte by SetDataCharacteristics, so these numeric values, 0 and
        /// 2, are what the library receives, not a bit count.
        /// </summary>
        public enum FT_STOP_BITS : byte
        {
            FT_STOP_BITS_1 = 0,

            FT_STOP_BITS_2 = 2,
        }


        /// <summary>
        /// Passed as a byte by SetDataCharacteristics; the value 0 is FT_PARITY_NONE, which is also
        /// what an untouched DeviceDataCharacteristics holds.
        /// </summary>
        public enum FT_PARITY : byte
        {
            FT_PARITY_NONE = 0,
            FT_PARITY_ODD = 1,
            FT_PARITY_EVEN = 2,
            FT_PARITY_MARK = 3,
            FT_PARITY_SPACE = 4
        }

        /// <summary>
        /// Ushort-backed to match the native flow control argument that SetFlowControl casts to;
        /// Xon and Xoff from DeviceFlowControl travel with it.
        /// </summary>
        public enum FT_FLOW_CONTROL : ushort
        {
            FT_FLOW_NONE = 0x0000,
            FT_FLOW_RTS_CTS = 0x0100,
            FT_FLOW_DTR_DSR = 0x0200,
            FT_FLOW_XON_XOFF = 0x0400
        }


        /// <summary>
        /// Purge defaults to both bits, so calling it without flags passes 3 and clears both
        /// directions.
        /// </summary>
        [Flags]
        public enum FT_PURGE_FLAGS : uint
        {
            FT_PURGE_RX = 1,
            FT_PURGE_TX = 2
        }


        /// <summary>
        /// Serves both as the mask handed to SetEventNotification and as the type of the event
        /// status that GetStatus returns.
        /// </summary>
        [Flags]
        public enum FT_EVENT_FLAGS : uint
        {
            FT_EVENT_RXCHAR = 0x0001,
            FT_EVENT_MODEM_STATUS = 0x0002,
            FT_EVENT_LINE_STATUS = 0x0004
        }


        /// <summary>
        /// The members take implicit values from 0 upward, FT_OK = 0 through
        /// FT_DEVICE_LIST_NOT_READY = 19, and the D2xx forwarders cast raw status numbers straight
        /// to this enum, so the member order must follow the library's numeric codes.
        /// FT_OTHER_ERROR doubles as the code every wrapper returns when it catches an exception.
        /// </summary>
        public enum FT_STATUS : uint
        {
            /// <summary>
            /// Status OK.
            /// </summary>
            FT_OK = 0,

            /// <summary>
            /// The FT_HANDLE is not a valid handle.
            /// </summary>
            FT_INVALID_HANDLE,

            /// <summary>
            /// The device could not be found.
            /// </summary>
            FT_DEVICE_NOT_FOUND,

            /// <summary>
            /// The device was not open.
            /// </summary>
            FT_DEVICE_NOT_OPENED,

            /// <summary>
            /// An I/O error has occured in the driver.
            /// </summary>
            FT_IO_ERROR,

            /// <summary>
            /// There are insufficient resources to allocate a buffer.
            /// </summary>
            FT_INSUFFICIENT_RESOURCES,

            /// <summary>
            /// An invalid parameter was passed to the API.
            /// </summary>
            FT_INVALID_PARAMETER,

            /// <summary>
            /// The requested baud rate is invalid.
            /// </summary>
            FT_INVALID_BAUD_RATE,

            /// <summary>
            /// Device not opened for erase.
            /// </summary>
            FT_DEVICE_NOT_OPENED_FOR_ERASE,

            /// <summary>
            /// Device not opened for write.
            /// </summary>
            FT_DEVICE_NOT_OPENED_FOR_WRITE,

            /// <summary>
            /// Failed to write to device.
            /// </summary>
            FT_FAILED_TO_WRITE_DEVICE,

            /// <summary>
            /// Failed to read from the EEPROM.
            /// </summary>
            FT_EEPROM_READ_FAILED,

            /// <summary>
            /// Failed to write to the EEPROM.
            /// </summary>
            FT_EEPROM_WRITE_FAILED,

            /// <summary>
            /// Failed to erase the EEPROM.
            /// </summary>
            FT_EEPROM_ERASE_FAILED,

            /// <summary>
            /// An EEPROM is not fitted to the device.
            /// </summary>
            FT_EEPROM_NOT_PRESENT,

            /// <summary>
            /// An EEPROM is fitted to the device but it is not programmed.
            /// </summary>
            FT_EEPROM_NOT_PROGRAMMED,

            /// <summary>
            /// Invalid arguments.
            /// </summary>
            FT_INVALID_ARGS,

            /// <summary>
            /// The device is not supported by DLL.
            /// </summary>
            FT_NOT_SUPPORTED,

            /// <summary>
            /// Any other error.
            /// </summary>
            FT_OTHER_ERROR,

            /// <summary>
            /// The device info list is not loaded.
            /// </summary>
            FT_DEVICE_LIST_NOT_READY
        }

        /// <summary>
        /// Filled by casting the raw uint type from FT_GetDeviceInfoDetail; a number with no member
        /// here is kept and prints as the bare number, for example 17.
        /// </summary>
        public enum FT_DEVICE : uint
        {
            FT_DEVICE_BM = 0x00000000,
            FT_DEVICE_AM = 0x00000001,
            FT_DEVICE_100AX = 0x00000002,
            FT_DEVICE_UNKNOWN = 0x00000003,
            FT_DEVICE_2232C = 0x00000004,
            FT_DEVICE_232R = 0x00000005,
            FT_DEVICE_2232H = 0x00000006,
            FT_DEVICE_4232H = 0x00000007,
            FT_DEVICE_232H = 0x00000008,
            FT_DEVICE_X_SERIES = 0x00000009,
            FT_DEVICE_4222H_0 = 0x0000000A,
            FT_DEVICE_4222H_1_2 = 0x0000000B,
            FT_DEVICE_4222H_3 = 0x0000000C,
            FT_DEVICE_4222_PROG = 0x0000000D,
            FT_DEVICE_900 = 0x0000000E,
            FT_DEVICE_930 = 0x0000000F,
            FT_DEVICE_UMFTPD3A = 0x00000010,
        }
        #endregion

        #region Public Structures
        /// <summary>
        /// One entry of the list GetDeviceList builds; the serial number and description arrive
        /// already trimmed, and entries with an empty serial never get built.
        /// </summary>
        public class FT_DEVICE_LIST_INFO_NODE
        {
            /// <summary>
            /// These sizes are used as StringBuilder capacities in GetDeviceList and as the
            /// unmanaged buffer sizes in ListDevicesTest, so changing them changes both.
            /// </summary>
            public const int SerialNumberLengthMax = 16;
            public const int DescriptionLengthMax = 64;

            public FT_DEVICE_INFO_FLAGS Flags;
            public FT_DEVICE Type;
            public uint ID;
            public uint LocationId;
            public string SerialNumber;
            public string Description;
            /// <summary>
            /// Copied from the handle output of FT_GetDeviceInfoDetail; building or printing a node
            /// never opens or closes a device.
            /// </summary>
            public IntPtr DeviceHandle;

            public FT_DEVICE_LIST_INFO_NODE( FT_DEVICE_INFO_FLAGS flags, FT_DEVICE type, uint id, uint locationId, 
                                             string serialNumber, string description, IntPtr deviceHandle )
            {
                Flags = flags;
                Type = type;
                ID = id;
                LocationId = locationId;
                SerialNumber = serialNumber;
                Description = description;
                DeviceHandle = deviceHandle;
            }

            /// <summary>
            /// Formats both ids as eight lowercase hex digits, so a LocationId of 0x1234 prints as
            /// "LocationId:0x00001234"; the string ends with a trailing space.
            /// </summary>
            public override string ToString(  )
            {
                return string.Format( "Serial:{0}, \"{1}\", Handle[{2}], Type:[{3}], LocationId:0x{4:x8}, Id:0x{5:x8}, Flags:{6} ",
                                      SerialNumber, Description, DeviceHandle, Type, LocationId, ID, Flags );
            }
        }


        /// <summary>
        /// Holds the three settings SetDataCharacteristics sends. The fields start at 0, which is
        /// FT_STOP_BITS_1 and FT_PARITY_NONE, but FT_DATA_BITS has no member with value 0, so set
        /// WordLength before use.
        /// </summary>
        public class DeviceDataCharacteristics
        {
            public DeviceDataCharacteristics() {}

            public FT_DATA_BITS WordLength
            {
                set
                {
                    wordLength = value;
                }
                get
                {
                    return wordLength;
                }
            }

            public FT_STOP_BITS StopBits
            {
                set
                {
                    stopBits = value;
                }
                get
                {
                    return stopBits;
                }
            }

            public FT_PARITY Parity
            {
                set
                {
                    parity = value;
                }
                get
                {
                    return parity;
                }
            }

            private FT_DATA_BITS wordLength;
            private FT_STOP_BITS stopBits;
            private FT_PARITY parity;
        }


        /// <summary>
        /// Holds the arguments for SetFlowControl. A fresh instance has FT_FLOW_NONE with Xon and
        /// Xoff at 0; the two bytes are passed on whatever the chosen mode.
        /// </summary>
        public class DeviceFlowControl
        {
            public DeviceFlowControl() {}

            public FT_FLOW_CONTROL FlowControl
            {
                set
                {
                    flowControl = value;
                }
                get
                {
                    return flowControl;
                }
            }

            public byte Xon
            {
                set
                {
                    xon = value;
                }
                get
                {
                    return xon;
                }
            }

            public byte Xoff
            {
                set
                {
                    xoff = value;
                }
                get
                {
                    return xoff;
                }
            }

            /// <summary>
            /// Prints Xon and Xoff in uppercase hex without a prefix, so an Xon of 17 appears as
            /// "Xon 11".
            /// </summary>
            public override string ToString()
            {
                return string.Format( "FlowControl: {0} Xon {1:X} Xoff {2:X}", FlowControl, Xon, Xoff );
            } 

            private FT_FLOW_CONTROL flowControl;
            private byte xon;
            private byte xoff;

        }

        #endregion

        /// <summary>
        /// Static constructor, executed once when the first static function is called
        /// </summary>
        static FtdiDriver()
        {
            // Runs once, before the first use of any static member. SetVidPid would return
            // FT_NOT_SUPPORTED on Windows anyway, so this check also keeps that warning out of the
            // log there.
            if ( !ProcessUtil.SoftwarePlatform.IsWindowsVariant() )
            {
                // The non-Windows driver libraries need the additional product ids registered before use.
                var newPids = new List<uint>
                              {
                                  0x0021,
                                  0x0023,
                                  0x0025,
                              };

                // One more product id is registered only when this option is on, so the set of
                // recognised devices depends on configuration read during the first touch of the
                // class.
                if (Options.Options.SupportsPrirora12Tile)
                {
                    newPids.Add(0x0024);
                }

                foreach ( var pid in newPids )
                {
                    // SetVidPid catches its own exceptions, including a missing native library,
                    // and reports them as a status, so a failed registration only logs a warning
                    // here and never stops the constructor.
                    if ( SetVidPid( 0x31d9, pid ) != FT_STATUS.FT_OK )
                    {
                        logContext.TraceEvent( TraceEventType.Warning, 0, string.Format( "Ftdi failed to register vid 0x{0:x4} and pid 0x{1:x4}", 0x31d9, pid ) );
                    }
                }
            }
        }

        /// <summary>
        /// Passed to every stopwatch the wrappers create; it reads the field again when called, so
        /// it logs nothing once DisableDiagnosticsData has cleared it.
        /// </summary>
        private static void OperationCompleteCallback()
        {
            if ( timingDiagnostics == null )
            {
                logContext.TraceEvent( TraceEventType.Information, "Timing data is not being collected" );
                return;
            }

            timingDiagnostics.LogProfilingData( logContext );
        }

        /// <summary>
        /// Unlike OperationCompleteCallback, reports an absent collector on the console instead of
        /// the trace source and hands LogProfilingData no trace source.
        /// </summary>
        public static void WriteDiagnosticsDataToCommandLine()
        {
            if ( timingDiagnostics == null )
            {
                Console.WriteLine( "Timing data is not being collected" );
                return;
            }

            timingDiagnostics.LogProfilingData( null );
        }

        /// <summary>
        /// Replaces any earlier collector, so data gathered before this call is no longer reachable
        /// from this class.
        /// </summary>
        public static void StartNewDiagnosticsData()
        {
            logContext.TraceEvent( TraceEventType.Information, "Starting new timing data collection" );
            timingDiagnostics = new UsingStopWatchDiagnostics( 1 );
        }


        public static void DisableDiagnosticsData()
        {
            logContext.TraceEvent( TraceEventType.Information, "Disabling timing data collection" );
            timingDiagnostics = null;
        }

        /// <summary>
        /// Checks for existence of required Driver Library.
        /// </summary>
        public static bool LibraryIsPresent()
        {
            // Starts as false so an unrecognised platform, which never sets location, reports the
            // library as absent.
            bool retVal = false;

            var location = string.Empty;

            // The checks run in this order and only the first match applies: Windows looks in the
            // system folder, macOS and Linux look in the application base folder, for example
            // "<base>/libFTD2XX.so" on Linux.
            if ( ProcessUtil.SoftwarePlatform.IsWindowsVariant() )
            {
                string fileName = LibraryName + ".dll";
                location = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.System ), fileName );
                retVal = File.Exists( location );
            }
            else if ( ProcessUtil.SoftwarePlatform.IsMacOS() )
            {
                string fileName = LibraryName + ".dylib";
                location = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, fileName );
                retVal = File.Exists( location );
            }
            else if ( ProcessUtil.SoftwarePlatform.IsLinux() )
            {
                string fileName = "lib" + LibraryName + ".so";
                location = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, fileName );
                retVal = File.Exists( location );
            }
            else
            {
                logContext.TraceEvent( TraceEventType.Warning, 0, "Ftdi Driver is unable to determine the os platform" );
            }

            // The empty-location test keeps the unknown-platform case from logging a second,
            // pathless warning after the one above.
            if ( !retVal && !string.IsNullOrEmpty( location ) )
            {
                logContext.TraceEvent( TraceEventType.Warning, 0, "Ftdi unable to find library in '" + location + "'" );
            }

            return retVal;
        }

        #region Public Ftdi Wrapping Functions
        /// <summary>
        /// On Windows this returns FT_NOT_SUPPORTED without touching the library; elsewhere any
        /// exception from loading or calling it becomes FT_OTHER_ERROR after logging.
        /// </summary>
        public static FT_STATUS SetVidPid( uint vid, uint pid )
        {
            try
            {
                if ( ProcessUtil.SoftwarePlatform.IsWindowsVariant() )
                {
                    logContext.TraceEvent( TraceEventType.Warning, 0, "Windows Ftdi library does not support setting vid and pid." );
                    return FT_STATUS.FT_NOT_SUPPORTED;
                }

                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_SetVIDPID", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_SetVIDPID( vid, pid );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                   string.Format( "FT_SetVIDPID failed with {0}", ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Available on Windows only; elsewhere it returns FT_NOT_SUPPORTED with driverVersion left
        /// at 0. The handle must come from OpenBySerialNumber.
        /// </summary>
        public static FT_STATUS GetDriverVersion( IntPtr deviceHandle, out uint driverVersion )
        {
            // Set before the try so every return path, including the catch and the non-Windows
            // branch, hands the caller a defined 0.
            driverVersion = 0;

            try
            {
                if ( ProcessUtil.SoftwarePlatform.IsWindowsVariant() )
                {
                    // Provide timing diagnostics for this library call.
                    using ( timingDiagnostics?.CreateUsingStopwatch( "FT_GetDriverVersion", logContext, 250, OperationCompleteCallback ) )
                    {
                        return NativeMethods.FT_GetDriverVersion( deviceHandle, out driverVersion );
                    }
                }

                logContext.TraceEvent( TraceEventType.Warning, 0, "GetDriverVersion is only supported on Windows." );
                return FT_STATUS.FT_NOT_SUPPORTED;
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                   string.Format( "FT_GetDriverVersion failed with {0}", ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// Same shape as GetDriverVersion but needs no device handle; libraryVersion stays 0 on
        /// non-Windows platforms and on exceptions.
        /// </summary>
        public static FT_STATUS GetLibraryVersion( out uint libraryVersion )
        {
            libraryVersion = 0;

            try
            {
                if ( ProcessUtil.SoftwarePlatform.IsWindowsVariant() )
                {
                    using ( timingDiagnostics?.CreateUsingStopwatch( "FT_GetLibraryVersion", logContext, 250, OperationCompleteCallback ) )
                    {
                        return NativeMethods.FT_GetLibraryVersion( out libraryVersion );
                    }
                }

                logContext.TraceEvent( TraceEventType.Warning, 0, "GetLibraryVersion is only supported on Windows." );
                return FT_STATUS.FT_NOT_SUPPORTED;
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                   string.Format( "GetLibraryVersion failed with {0}", ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Prints results to the console rather than the trace source and has no try around the
        /// first native call, so an exception from it, such as a missing library, reaches the
        /// caller. It queries serial numbers, descriptions and locations in three separate calls.
        /// </summary>
        public static void ListDevicesTest()
        {
            uint numAttached;
            FT_STATUS retVal;

            using ( timingDiagnostics?.CreateUsingStopwatch( "FT_ListDevices FT_LIST_NUMBER_ONLY", logContext, 250, OperationCompleteCallback ) )
            {
                retVal = NativeMethods.FT_ListDevices( out numAttached, IntPtr.Zero, FT_LIST_FLAGS.FT_LIST_NUMBER_ONLY );
            }

            if ( retVal != FT_STATUS.FT_OK )
            {
                Console.WriteLine( string.Format( "FT_ListDevices failed with {0}.", retVal ) );
                return;
            }

            Console.WriteLine( string.Format( "FT_ListDevices reports there are {0} devices", numAttached ) );

            // With no devices nothing is allocated, so the finally block below is never entered.
            if ( numAttached == 0 )
            {
                return;
            }

            // The pointer arrays get one slot more than there are devices; that last slot is never
            // assigned and stays IntPtr.Zero, so the array handed to FT_ListDevices ends with a
            // null pointer after the device buffers.
            IntPtr[] serialNumberPtrs = new IntPtr[numAttached + 1];
            IntPtr[] descriptionPtrs = new IntPtr[numAttached + 1];
            int[] locationArray = new int[numAttached];

            try
            {
                FT_STATUS serialStatus;
                FT_STATUS descriptionStatus;
                FT_STATUS locationStatus;

                // Allocate memory
                for ( int i = 0; i < numAttached; i++ )
                {
                    // Each device gets its own unmanaged buffer per field, sized from the node's
                    // maximum lengths, 16 bytes for a serial and 64 for a description.
                    serialNumberPtrs[i] = Marshal.AllocHGlobal( FT_DEVICE_LIST_INFO_NODE.SerialNumberLengthMax );
                    descriptionPtrs[i] = Marshal.AllocHGlobal( FT_DEVICE_LIST_INFO_NODE.DescriptionLengthMax );

                    // The buffers are zero-filled so that a buffer the library leaves untouched
                    // reads back as an empty string instead of leftover memory.
                    for ( int j = 0; j < FT_DEVICE_LIST_INFO_NODE.SerialNumberLengthMax; j++ )
                    {
                        Marshal.WriteByte( serialNumberPtrs[i], j, 0 );
                    }

                    for ( int j = 0; j < FT_DEVICE_LIST_INFO_NODE.DescriptionLengthMax; j++ )
                    {
                        Marshal.WriteByte( descriptionPtrs[i], j, 0 );
                    }
                }

                // The three queries are independent: a failure is printed and recorded in its own
                // status, and the loop below then shows "Unknown" only for that column.
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_ListDevices FT_OPEN_BY_SERIAL_NUMBER", logContext, 250, OperationCompleteCallback ) )
                {
                    serialStatus = NativeMethods.FT_ListDevices( serialNumberPtrs, out numAttached, FT_LIST_FLAGS.FT_OPEN_BY_SERIAL_NUMBER | FT_LIST_FLAGS.FT_LIST_ALL );
                }
                if ( serialStatus != FT_STATUS.FT_OK )
                {
                    Console.WriteLine( string.Format( "FT_ListDevices FT_OPEN_BY_SERIAL_NUMBER failed with status {0}", serialStatus ) );
                }

                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_ListDevices FT_OPEN_BY_DESCRIPTION", logContext, 250, OperationCompleteCallback ) )
                {
                    descriptionStatus = NativeMethods.FT_ListDevices( descriptionPtrs, out numAttached, FT_LIST_FLAGS.FT_OPEN_BY_DESCRIPTION | FT_LIST_FLAGS.FT_LIST_ALL );
                }
                if ( descriptionStatus != FT_STATUS.FT_OK )
                {
                    Console.WriteLine( string.Format( "FT_ListDevices FT_OPEN_BY_DESCRIPTION failed with status {0}", descriptionStatus ) );
                }

                // Uses the int[] overload, so the library writes numeric location ids straight
                // into locationArray instead of into string buffers.
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_ListDevices FT_OPEN_BY_LOCATION", logContext, 250, OperationCompleteCallback ) )
                {
                    locationStatus = NativeMethods.FT_ListDevices( locationArray, out numAttached, FT_LIST_FLAGS.FT_OPEN_BY_LOCATION | FT_LIST_FLAGS.FT_LIST_ALL );
                }
                if ( locationStatus != FT_STATUS.FT_OK )
                {
                    Console.WriteLine( string.Format( "FT_ListDevices FT_OPEN_BY_LOCATION failed with status {0}", locationStatus ) );
                }

                // numAttached is written again by each of the three calls, so the count used here
                // is the one returned by the location query.
                for ( int i = 0; i < numAttached; i++ )
                {
                    string serial = ( serialStatus == FT_STATUS.FT_OK ) ? Marshal.PtrToStringAnsi( serialNumberPtrs[i] ) : "Unknown";
                    string desc = ( descriptionStatus == FT_STATUS.FT_OK ) ? Marshal.PtrToStringAnsi( descriptionPtrs[i] ) : "Unknown";
                    // Formats in lowercase hex without padding, so a location of 0x1234 prints as
                    // "0x1234".
                    string loc = ( locationStatus == FT_STATUS.FT_OK ) ? string.Format( "0x{0:x}", locationArray[i] ) : "Unknown";

                    Console.WriteLine( string.Format( "Device {0} has serial '{1}', description: '{2}', location '{3}'", i, serial, desc, loc ) );
                }
            }
            finally
            {
                // Free the memory.
                serialNumberPtrs.ForEach( pntr => Marshal.FreeHGlobal( pntr ) );
                // Runs even when a query throws; the unassigned final slot is IntPtr.Zero, and
                // FreeHGlobal does nothing for a null pointer.
                descriptionPtrs.ForEach( pntr => Marshal.FreeHGlobal( pntr ) );
            }
        }

        /// <summary>
        /// Reports only success or failure; a true result with numDevs at 0 means the call worked
        /// and found no devices. It does not take the enumeration lock, and an exception from the
        /// native call reaches the caller.
        /// </summary>
        public static bool GetNumDevices( out uint numDevs )
        {
            numDevs = 0;
            FT_STATUS ftStatus;

            using ( timingDiagnostics?.CreateUsingStopwatch( "FT_ListDevices FT_LIST_NUMBER_ONLY", logContext, 250, OperationCompleteCallback ) )
            {
                // no arguments, just need FT_LIST_NUMBER_ONLY
                ftStatus = NativeMethods.FT_ListDevices( out numDevs, IntPtr.Zero, FT_LIST_FLAGS.FT_LIST_NUMBER_ONLY );
            }

            // On failure the status itself is only logged, so callers that need the exact code
            // must use another method.
            if ( ftStatus != FT_STATUS.FT_OK )
            {
                logContext.TraceEvent( TraceEventType.Warning, string.Format( "GetNumDevices: FT_ListDevices returned status {0}", ftStatus ) );
                return false;
            }

            logContext.TraceEvent( TraceEventType.Verbose, "GetNumDevices: FT_ListDevices detected {0} devices.", numDevs );
            return true;
        }

        /// <summary>
        /// Creates the library's device info list, then reads it back entry by entry; both steps
        /// run under s_syncObject so an open or close on another thread cannot interleave with the
        /// list being read by index.
        /// </summary>
        public static FT_STATUS GetDeviceList( out List<FT_DEVICE_LIST_INFO_NODE> deviceInfos )
        {
            // Assigned before the try, so the caller always receives a list; after an exception it
            // holds whatever entries were added before the failure.
            deviceInfos = new List<FT_DEVICE_LIST_INFO_NODE>(  );

            try
            {
                lock ( s_syncObject )
                {
                    uint numDevs = 0;
                    long getDeviceListStart = Stopwatch.GetTimestamp();
                    FT_STATUS ftStatus;

                    using ( timingDiagnostics?.CreateUsingStopwatch( "FT_CreateDeviceInfoList", logContext, 250, OperationCompleteCallback ) )
                    {
                        ftStatus = NativeMethods.FT_CreateDeviceInfoList( out numDevs );
                    }

                    // Measured by hand as well as through timingDiagnostics, so the slow-call
                    // warning below fires even when timing collection is off.
                    float FTStatusMs = StopwatchHelperFunctions.MillisecondsSinceTimestamp( getDeviceListStart );
                    logContext.TraceEvent( TraceEventType.Verbose, 0, "FT_CreateDeviceInfoList execution took {0}ms", FTStatusMs );
                    // A list creation over 1000 ms is logged as a warning but otherwise treated
                    // like any successful call.
                    if ( FTStatusMs > 1000 )
                    {
                        logContext.TraceEvent( TraceEventType.Warning, 0, string.Format( "FT_CreateDeviceInfoList execution took unexpectedly long time {0}ms", FTStatusMs ) );
                    }

                    if ( ftStatus != FT_STATUS.FT_OK )
                    {
                        logContext.TraceEvent( TraceEventType.Warning, 0, string.Format( "Failed to get create device info list with {0}", ftStatus.ToString(  ) ) );
                        return ftStatus;
                    }

                    long ftDeviceInfo = Stopwatch.GetTimestamp();

                    // Indexes run from 0 to numDevs - 1 in the list just created. An entry whose
                    // detail call fails is logged and skipped, so with numDevs = 3 and one failure
                    // the result holds 2 entries while the status is still FT_OK.
                    for ( uint i = 0; i < numDevs; i++ )
                    {
                        FT_STATUS retVal;

                        FT_DEVICE_INFO_FLAGS flags = 0;
                        FT_DEVICE type = FT_DEVICE.FT_DEVICE_BM;
                        uint id = 0;
                        uint locationId = 0;
                        // The capacities give the native call room for the longest serial number
                        // and description it can return.
                        var serialNumber = new StringBuilder( FT_DEVICE_LIST_INFO_NODE.SerialNumberLengthMax );
                        var description = new StringBuilder( FT_DEVICE_LIST_INFO_NODE.DescriptionLengthMax );
                        IntPtr handle;

                        using ( timingDiagnostics?.CreateUsingStopwatch( "FT_GetDeviceInfoDetail", logContext, 250, OperationCompleteCallback ) )
                        {
                            retVal = NativeMethods.FT_GetDeviceInfoDetail( i, out flags, out type, out id, out locationId, serialNumber, description, out handle );
                        }
                        if ( retVal != FT_STATUS.FT_OK )
                        {
                            logContext.TraceEvent( TraceEventType.Warning, 0, string.Format( "Failed to get device info with {0}", retVal.ToString(  ) ) );
                            continue;
                        }

                        // Trimmed before the empty checks, so a field that holds only spaces
                        // counts as empty.
                        string cleanSerialNumber = serialNumber.ToString().Trim();
                        string cleanDescription = description.ToString().Trim();

                        // A missing description is only logged; the device is still listed with an
                        // empty Description.
                        if ( string.IsNullOrEmpty( cleanDescription ) )
                        {
                            logContext.TraceEvent( TraceEventType.Warning, 0, string.Format( "Failed to get valid device description for device {0}, Id {1}, location 0x{2:X} handle [{3}] ", i, id, locationId, handle ) );
                        }

                        // A missing serial number drops the device, because OpenBySerialNumber
                        // needs a serial to open it by.
                        if ( string.IsNullOrEmpty( cleanSerialNumber ) )
                        {
                            logContext.TraceEvent( TraceEventType.Warning, 0, string.Format( "Failed to get valid device serial number for device {0}, Id {1}, description \"{2}\" location 0x{3:X} handle [{4}] ", i, id, cleanDescription, locationId, handle ) );
                            continue;
                        }

                        var info = new FT_DEVICE_LIST_INFO_NODE( flags, type, id, locationId, cleanSerialNumber, cleanDescription, handle );

                        deviceInfos.Add( info );
                    }

                    float FTInfoMs = StopwatchHelperFunctions.MillisecondsSinceTimestamp( ftDeviceInfo );
                    logContext.TraceEvent( TraceEventType.Verbose, 0, "FT_GetDeviceInfoDetail execution took {0}ms", FTInfoMs );
                    if ( FTInfoMs > 1000 )
                    {
                        logContext.TraceEvent( TraceEventType.Warning, 0, string.Format( "FT_GetDeviceInfoDetail execution took unexpectedly long time {0}ms", FTInfoMs ) );
                    }

                    // This is the status of FT_CreateDeviceInfoList, which is FT_OK here, so
                    // skipped entries never change the returned code.
                    return ftStatus;
                } // End of lock
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                       string.Format( "GetDeviceList failed with {0}", ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Opens by serial number only; pass the trimmed SerialNumber from GetDeviceList. The lock
        /// is the one GetDeviceList and Close take, and deviceHandle stays IntPtr.Zero if the call
        /// throws.
        /// </summary>
        public static FT_STATUS OpenBySerialNumber( string serialNumber, out IntPtr deviceHandle )
        {
            deviceHandle = IntPtr.Zero;
            long openStart = Stopwatch.GetTimestamp(  );

            try
            {
                lock ( s_syncObject )
                {
                    using ( timingDiagnostics?.CreateUsingStopwatch( "FT_OpenEx", logContext, 250, OperationCompleteCallback ) )
                    {
                        return NativeMethods.FT_OpenEx( serialNumber, FT_OPEN_FLAGS.FT_OPEN_BY_SERIAL_NUMBER, out deviceHandle );
                    }
                } // End of lock
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                       string.Format( "OpenBySerialNumber on device with serial {0} failed with {1}", serialNumber, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// A null ddc throws inside the try and so comes back as FT_OTHER_ERROR after logging, like
        /// any other exception here.
        /// </summary>
        public static FT_STATUS SetDataCharacteristics( IntPtr deviceHandle, DeviceDataCharacteristics ddc )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_SetDataCharacteristics", logContext, 250, OperationCompleteCallback ) )
                {
                    // Each enum is cast to the byte the library takes, so the values defined above
                    // are exactly what the device is configured with.
                    return NativeMethods.FT_SetDataCharacteristics( deviceHandle, (byte)ddc.WordLength,
                                                      (byte)ddc.StopBits, (byte)ddc.Parity );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                       string.Format( "SetDataCharacteristics on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// The flow control mode is cast to ushort, and the Xon and Xoff bytes are passed as they
        /// are; a null argument ends up as FT_OTHER_ERROR.
        /// </summary>
        public static FT_STATUS SetFlowControl( IntPtr deviceHandle, DeviceFlowControl deviceFlowControl )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_SetFlowControl", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_SetFlowControl( deviceHandle, (ushort)deviceFlowControl.FlowControl,
                                                  deviceFlowControl.Xon, deviceFlowControl.Xoff );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                       string.Format( "SetFlowControl on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// The enum limits callers to the listed rates, and the cast sends the rate's numeric
        /// value, for example 115200.
        /// </summary>
        public static FT_STATUS SetBaudRate( IntPtr deviceHandle, FT_BAUD_RATE baudRate )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_SetBaudRate", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_SetBaudRate( deviceHandle, (uint)baudRate );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                       string.Format( "SetBaudRate on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// Both timeouts are passed through unchanged in milliseconds, with no range check here.
        /// </summary>
        public static FT_STATUS SetTimeouts( IntPtr deviceHandle, uint readTimeoutMs, uint writeTimeoutMs )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_SetTimeouts", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_SetTimeouts( deviceHandle, readTimeoutMs, writeTimeoutMs );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "SetTimeouts on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Passes the latency byte through unchanged, so only 0 to 255 ms can be requested, with no
        /// range check here.
        /// </summary>
        public static FT_STATUS SetLatencyTimer( IntPtr deviceHandle, byte latencyMs )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_SetLatencyTimer", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_SetLatencyTimer( deviceHandle, latencyMs );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                       string.Format( "SetLatencyTimer on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// latencyMs is preset to 0 so a thrown exception still leaves a defined value; when the
        /// native call returns an error code, the value is whatever the library wrote.
        /// </summary>
        public static FT_STATUS GetLatencyTimer( IntPtr deviceHandle, out byte latencyMs )
        {
            latencyMs = 0x00;

            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_GetLatencyTimer", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_GetLatencyTimer( deviceHandle, out latencyMs );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                       string.Format( "GetLatencyTimer on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// Registers the given wait handle for the chosen events; a null eventHandle throws when
        /// SafeWaitHandle is read and is reported as FT_OTHER_ERROR.
        /// </summary>
        public static FT_STATUS SetEventNotification( IntPtr deviceHandle, FT_EVENT_FLAGS eventFlags, EventWaitHandle eventHandle )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_SetEventNotification", logContext, 250, OperationCompleteCallback ) )
                {
                    // Passing SafeWaitHandle, not a raw pointer, lets the marshaler hold a
                    // reference on the handle for the length of the native call.
                    return NativeMethods.FT_SetEventNotification( deviceHandle, eventFlags, eventHandle.SafeWaitHandle );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                       string.Format( "SetEventNotification on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        public static FT_STATUS SetBreakOn( IntPtr deviceHandle )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_SetBreakOn", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_SetBreakOn( deviceHandle );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "SetBreakOn on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        public static FT_STATUS SetBreakOff( IntPtr deviceHandle )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_SetBreakOff", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_SetBreakOff( deviceHandle );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "SetBreakOff on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Takes no lock and only forwards to the library; pairs with RestartInTask below.
        /// </summary>
        public static FT_STATUS StopInTask( IntPtr deviceHandle )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_StopInTask", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_StopInTask( deviceHandle );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "StopInTask on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        public static FT_STATUS RestartInTask( IntPtr deviceHandle )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_RestartInTask", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_RestartInTask( deviceHandle );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "RestartInTask on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// The default argument combines both purge bits, so Purge(handle) clears the receive and
        /// transmit buffers together.
        /// </summary>
        public static FT_STATUS Purge( IntPtr deviceHandle, FT_PURGE_FLAGS purgeFlags = ( FT_PURGE_FLAGS.FT_PURGE_RX | FT_PURGE_FLAGS.FT_PURGE_TX ) )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_Purge", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_Purge( deviceHandle, purgeFlags );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "Purge on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// Takes s_syncObject so a close cannot run while GetDeviceList is reading the device info
        /// list or another open is in progress; the handle should not be used after this returns
        /// FT_OK.
        /// </summary>
        public static FT_STATUS Close( IntPtr deviceHandle )
        {
            long closeStart = Stopwatch.GetTimestamp();

            try
            {
                lock ( s_syncObject )
                {
                    using ( timingDiagnostics?.CreateUsingStopwatch( "FT_Close", logContext, 250, OperationCompleteCallback ) )
                    {
                        return NativeMethods.FT_Close( deviceHandle );
                    }
                } // End of lock
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "Close on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// numBytesRead is preset to 0 so the caller sees 0 after an exception; a null dataBuffer
        /// throws on Length and comes back as FT_OTHER_ERROR.
        /// </summary>
        public static FT_STATUS Read( IntPtr deviceHandle, byte[] dataBuffer, uint numBytesToRead, out uint numBytesRead )
        {
            numBytesRead = 0;

            try
            {
                // Checks that the native call cannot be asked to write past the end of dataBuffer;
                // a buffer of 64 bytes allows numBytesToRead up to 64.
                PriroraAssert.Assert( numBytesToRead <= dataBuffer.Length, "Trying to read more bytes than the provided buffer" );

                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_Read", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_Read( deviceHandle, dataBuffer, numBytesToRead, out numBytesRead );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                       string.Format( "Read on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// Mirrors Read: the count must not exceed the buffer length, and numBytesWritten stays 0
        /// if anything throws.
        /// </summary>
        public static FT_STATUS Write( IntPtr deviceHandle, byte[] dataBuffer, uint numBytesToWrite, out uint numBytesWritten )
        {
            numBytesWritten = 0;

            try
            {
                PriroraAssert.Assert( numBytesToWrite <= dataBuffer.Length, "Trying to write more bytes than the provided buffer" );

                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_Write", logContext, 250, OperationCompleteCallback ) )
                {

                    return NativeMethods.FT_Write( deviceHandle, dataBuffer, numBytesToWrite, out numBytesWritten );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "Write on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// Despite covering line and modem status, this makes a single FT_GetModemStatus call and
        /// returns its raw uint unchanged.
        /// </summary>
        public static FT_STATUS GetLineAndModemStatus( IntPtr deviceHandle, out uint modemStatus )
        {
            modemStatus = 0;

            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_GetModemStatus", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_GetModemStatus( deviceHandle, out modemStatus );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "GetLineAndModemStatus on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// Makes the same library call as GetQueueStatus but presets the output to 0 before the try
        /// instead of setting it in the catch.
        /// </summary>
        public static FT_STATUS GetRxBytesAvailable( IntPtr deviceHandle, out uint numBytesAvailable )
        {
            numBytesAvailable = 0;

            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_GetQueueStatus", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_GetQueueStatus( deviceHandle, out numBytesAvailable );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "GetRxBytesAvailable on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// Returns the receive and transmit queue amounts and the pending event flags from one
        /// native call, with all three zeroed whenever the result is not usable.
        /// </summary>
        public static FT_STATUS GetStatus( IntPtr deviceHandle, out uint amountInRxQueue, out uint amountInTxQueue,
                                           out FT_EVENT_FLAGS eventStatus )
        {
            try
            {
                FT_STATUS retVal;
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_GetStatus", logContext, 250, OperationCompleteCallback ) )
                {
                    retVal = NativeMethods.FT_GetStatus( deviceHandle, out amountInRxQueue, out amountInTxQueue, out eventStatus );
               }

                // The values are logged before they are cleared, so the log shows what the library
                // wrote even though the caller only receives zeros.
                if ( retVal != FT_STATUS.FT_OK )
                {
                    logContext.TraceEvent( TraceEventType.Warning, 0,
                                       string.Format( "FT_GetStatus device [{0}] failed with {1}. Returned rx queue {2}, tx queue {3}, status {4}. Resetting values to 0.",
                                                      deviceHandle, retVal, amountInRxQueue, amountInTxQueue, eventStatus ) );
                    // Clearing outputs so that prior values that are not valid are not returned to calling functions.
                    amountInRxQueue = 0;
                    amountInTxQueue = 0;
                    eventStatus = 0;
                }
                return retVal;
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "FT_GetStatus on device with handle {0} failed with {1}. Resetting values to 0.",
                                                      deviceHandle, ex ) );
                // The outputs must be assigned here too, because an out parameter has to be set on
                // every return path and the exception may come before the native call fills them.
                amountInRxQueue = 0;
                amountInTxQueue = 0;
                eventStatus = 0;
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }

        /// <summary>
        /// amountInRxQueue is assigned only in the catch, which satisfies the out rule there; on
        /// the normal path its value is whatever the library wrote.
        /// </summary>
        public static FT_STATUS GetQueueStatus( IntPtr deviceHandle, out uint amountInRxQueue )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_GetQueueStatus", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_GetQueueStatus( deviceHandle, out amountInRxQueue );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                       string.Format( "GetQueueStatus on device with handle {0} failed with {1}", deviceHandle, ex ) );
                amountInRxQueue = 0;
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// Unlike ResetPort and CyclePort, this reset is attempted on every platform.
        /// </summary>
        public static FT_STATUS ResetDevice( IntPtr deviceHandle )
        {
            try
            {
                using ( timingDiagnostics?.CreateUsingStopwatch( "FT_ResetDevice", logContext, 250, OperationCompleteCallback ) )
                {
                    return NativeMethods.FT_ResetDevice( deviceHandle );
                }
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0,
                                       string.Format( "ResetDevice on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// Available on Windows only; other platforms get FT_NOT_SUPPORTED and a warning without
        /// any library call.
        /// </summary>
        public static FT_STATUS ResetPort( IntPtr deviceHandle )
        {
            try
            {
                if ( ProcessUtil.SoftwarePlatform.IsWindowsVariant() )
                {
                    using ( timingDiagnostics?.CreateUsingStopwatch( "FT_ResetPort", logContext, 250, OperationCompleteCallback ) )
                    {
                        return NativeMethods.FT_ResetPort( deviceHandle );
                    }
                }

                logContext.TraceEvent( TraceEventType.Warning, 0, "ResetPort is only supported on Windows." );
                return FT_STATUS.FT_NOT_SUPPORTED;
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "ResetPort on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }


        /// <summary>
        /// Same Windows-only rule as ResetPort; the handle is still passed through unchanged on
        /// Windows.
        /// </summary>
        public static FT_STATUS CyclePort( IntPtr deviceHandle )
        {
            try
            {
                if ( ProcessUtil.SoftwarePlatform.IsWindowsVariant() )
                {
                    using ( timingDiagnostics?.CreateUsingStopwatch( "FT_CyclePort", logContext, 250, OperationCompleteCallback ) )
                    {
                        return NativeMethods.FT_CyclePort( deviceHandle );
                    }
                }

                logContext.TraceEvent( TraceEventType.Warning, 0, "CyclePort is only supported on Windows." );
                return FT_STATUS.FT_NOT_SUPPORTED;
            }
            catch ( Exception ex )
            {
                logContext.TraceEvent( TraceEventType.Error, 0, 
                                       string.Format( "CyclePort on device with handle {0} failed with {1}", deviceHandle, ex ) );
                return FT_STATUS.FT_OTHER_ERROR;
            }
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// This collection of functions wraps the calls to the native driver library. Those with a
        /// body forward to its stand-in (stubs/FTD2XX_NET, D2xx); the others stay imports.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// The imported entry points load the library by name on their first call; if it cannot
            /// be found the runtime throws DllNotFoundException, which the calling wrapper catches
            /// and reports as FT_OTHER_ERROR.
            /// </summary>
            [DllImport( LibraryName, EntryPoint = "FT_SetVIDPID", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_SetVIDPID(
                [In] uint arg1,
                [In] uint arg2 );

            [DllImport( LibraryName, EntryPoint = "FT_GetDriverVersion", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_GetDriverVersion(
                [In] IntPtr arg1,
                [Out] out uint arg2 );

            [DllImport( LibraryName, EntryPoint = "FT_GetLibraryVersion", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_GetLibraryVersion(
                [Out] out uint arg1 );
            
            /// <summary>
            /// The cast to FT_STATUS relies on the numeric status codes matching the member order
            /// of FT_STATUS.
            /// </summary>
            internal static FT_STATUS FT_CreateDeviceInfoList(
                [Out] out uint arg1 ) => (FT_STATUS) D2xx.FT_CreateDeviceInfoList( out arg1 );

            internal static FT_STATUS FT_GetDeviceInfoDetail(
                [In] uint arg1,
                [Out] out FT_DEVICE_INFO_FLAGS arg2,
                [Out] out FT_DEVICE arg3,
                [Out] out uint arg4,
                [Out] out uint arg5,
                StringBuilder arg6,
                StringBuilder arg7,
                [Out] out IntPtr arg8 )
            {
                // The library reports flags and device type as plain uint values, so they are read
                // into locals and cast to the enums after the call.
                var status = (FT_STATUS) D2xx.FT_GetDeviceInfoDetail( arg1, out uint flags, out uint type, out arg4, out arg5, arg6, arg7, out arg8 );
                arg2 = (FT_DEVICE_INFO_FLAGS) flags;
                arg3 = (FT_DEVICE) type;
                return status;
            }

            /// <summary>
            /// The open flags are widened to uint for D2xx; the serial string is passed through
            /// untouched.
            /// </summary>
            internal static FT_STATUS FT_OpenEx(
                [In] string arg1,
                [In] FT_OPEN_FLAGS arg2,
                [Out] out IntPtr arg3 ) => (FT_STATUS) D2xx.FT_OpenEx( arg1, (uint) arg2, out arg3 );
            
            internal static FT_STATUS FT_Close(
                [In] IntPtr arg1 ) => (FT_STATUS) D2xx.FT_Close( arg1 );

            internal static FT_STATUS FT_Read(
                [In] IntPtr arg1,
                [Out] byte[] arg2,
                [In] uint arg3,
                [Out] out uint arg4 ) => (FT_STATUS) D2xx.FT_Read( arg1, arg2, arg3, out arg4 );

            internal static FT_STATUS FT_Write(
                [In] IntPtr arg1,
                [In] byte[] arg2,
                [In] uint arg3,
                [Out] out uint arg4 ) => (FT_STATUS) D2xx.FT_Write( arg1, arg2, arg3, out arg4 );

            internal static FT_STATUS FT_SetBaudRate(
                [In] IntPtr arg1,
                [In] uint arg2 ) => (FT_STATUS) D2xx.FT_SetBaudRate( arg1, arg2 );

            internal static FT_STATUS FT_SetDataCharacteristics(
                [In] IntPtr arg1,
                [In] byte arg2,
                [In] byte arg3,
                [In] byte arg4 ) => (FT_STATUS) D2xx.FT_SetDataCharacteristics( arg1, arg2, arg3, arg4 );

            internal static FT_STATUS FT_SetFlowControl(
                [In] IntPtr arg1,
                [In] ushort arg2,
                [In] byte arg3,
                [In] byte arg4 ) => (FT_STATUS) D2xx.FT_SetFlowControl( arg1, arg2, arg3, arg4 );

            internal static FT_STATUS FT_SetTimeouts(
                [In] IntPtr arg1,
                [In] uint arg2,
                [In] uint arg3 ) => (FT_STATUS) D2xx.FT_SetTimeouts( arg1, arg2, arg3 );

            internal static FT_STATUS FT_SetLatencyTimer(
                [In] IntPtr arg1,
                [In] byte arg2 ) => (FT_STATUS) D2xx.FT_SetLatencyTimer( arg1, arg2 );

            [DllImport( LibraryName, EntryPoint = "FT_GetLatencyTimer", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_GetLatencyTimer(
                [In] IntPtr arg1,
                [Out] out byte arg2 );

            /// <summary>
            /// The SafeHandle parameter makes the marshaler pass the underlying OS handle while
            /// keeping the SafeHandle alive during the call.
            /// </summary>
            [DllImport( LibraryName, EntryPoint = "FT_SetEventNotification", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_SetEventNotification(
                [In] IntPtr arg1,
                [In] FT_EVENT_FLAGS arg2,
                [In] SafeHandle arg3 );

            [DllImport( LibraryName, EntryPoint = "FT_SetBreakOn", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_SetBreakOn(
                [In] IntPtr arg1 );

            [DllImport( LibraryName, EntryPoint = "FT_SetBreakOff", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_SetBreakOff(
                [In] IntPtr arg1 );

            internal static FT_STATUS FT_Purge(
                [In] IntPtr arg1,
                [In] FT_PURGE_FLAGS arg2 ) => (FT_STATUS) D2xx.FT_Purge( arg1, (uint) arg2 );

            [DllImport( LibraryName, EntryPoint = "FT_GetModemStatus", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_GetModemStatus(
                [In] IntPtr arg1,
                [Out] out uint arg2 );

            internal static FT_STATUS FT_GetQueueStatus(
                [In] IntPtr arg1,
                [Out] out uint arg2 ) => (FT_STATUS) D2xx.FT_GetQueueStatus( arg1, out arg2 );

            /// <summary>
            /// Like FT_GetDeviceInfoDetail, the event status arrives as a uint and is cast to
            /// FT_EVENT_FLAGS after the call.
            /// </summary>
            internal static FT_STATUS FT_GetStatus(
                [In] IntPtr arg1,
                [Out] out uint arg2,
                [Out] out uint arg3,
                [Out] out FT_EVENT_FLAGS arg4 )
            {
                var status = (FT_STATUS) D2xx.FT_GetStatus( arg1, out arg2, out arg3, out uint events );
                arg4 = (FT_EVENT_FLAGS) events;
                return status;
            }

            [DllImport( LibraryName, EntryPoint = "FT_ResetDevice", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_ResetDevice(
                [In] IntPtr arg1 );

            [DllImport( LibraryName, EntryPoint = "FT_ResetPort", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_ResetPort(
                [In] IntPtr arg1 );
            
            [DllImport( LibraryName, EntryPoint = "FT_CyclePort", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_CyclePort(
                [In] IntPtr arg1 );

            [DllImport( LibraryName, EntryPoint = "FT_StopInTask", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_StopInTask(
                [In] IntPtr arg1 );

            [DllImport( LibraryName, EntryPoint = "FT_RestartInTask", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_RestartInTask(
                [In] IntPtr arg1 );

            /// <summary>
            /// Chosen by overload resolution whenever the first argument is an out uint, as in the
            /// number-only queries of GetNumDevices and ListDevicesTest.
            /// </summary>
            internal static FT_STATUS FT_ListDevices(
                [Out] out uint arg1,
                [In] IntPtr arg2,
                [In] FT_LIST_FLAGS arg3 ) => (FT_STATUS) D2xx.FT_ListDevices( out arg1, arg2, (uint) arg3 );

            /// <summary>
            /// The LPArray marshaling with [In][Out] passes the pointer array itself, so the
            /// library writes each string into the buffer the caller allocated at that index.
            /// </summary>
            [DllImport( LibraryName, EntryPoint = "FT_ListDevices", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_ListDevices(
                [In][Out][MarshalAs( UnmanagedType.LPArray )] IntPtr[] arg1,
                [Out] out uint arg2,
                [In] FT_LIST_FLAGS arg3 );

            /// <summary>
            /// Same entry point with an int array, which the location query fills with one numeric
            /// id per device.
            /// </summary>
            [DllImport( LibraryName, EntryPoint = "FT_ListDevices", CallingConvention = CallingConvention.StdCall )]
            internal static extern FT_STATUS FT_ListDevices(
                [In][Out][MarshalAs( UnmanagedType.LPArray )] int[] arg1,
                [Out] out uint arg2,
                [In] FT_LIST_FLAGS arg3 );
        }

        #endregion
    }
}
