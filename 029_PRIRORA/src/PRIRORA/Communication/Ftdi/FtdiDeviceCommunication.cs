/*
 * Wraps FTDI USB serial devices over the static FtdiDriver calls, with one instance per serial
 * number. Callers obtain instances through GetInstanceForDeviceNodeAndUpdate, which refreshes a
 * matching entry in the static FtdiDevices registry or builds a new one that adds itself to it.
 * Each instance keeps its device-list node, whose DeviceHandle is non-zero while the device is
 * open. A per-instance recursive reader/writer lock guards the node: open, close and update take
 * the write lock, and the other instance methods that reach the driver hold the read lock, with
 * syncObjectLength further serializing reads, writes and the rx count. The static constructor
 * registers console diagnostic commands that find devices by serial in the registry and hold only
 * the registry lock while calling the driver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.Communication.Ftdi
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once UnusedMember.Global
    public sealed class FtdiDeviceCommunication : PriroraDeviceCommunication
    {
        #region PRIRORA.ValdaRio.IPriroraDeviceDriver Member Implementations

        /// <summary>
        /// Fixed at 65536 for every instance; the value does not depend on the device node or on
        /// whether the device is open.
        /// </summary>
        public override uint? MaxRxBytesBufferSize
        {
            get => 65536;
        }

        /// <summary>
        /// Returns the node's serial number, which is also the key the registry lookup and every
        /// diagnostic command match against. Reading it under the read lock keeps it consistent
        /// with UpdateDevice, which changes node fields under the write lock.
        /// </summary>
        public override string Identifier
        {
            get
            {
                try
                {
                    syncObject.EnterReadLock();
                    return activeNode.SerialNumber;
                }
                finally
                {
                    syncObject.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Read under the read lock because UpdateDevice may replace the description, holding the
        /// write lock, when a fresh device-list node reports a different one.
        /// </summary>
        public override string Description
        {
            get
            {
                try
                {
                    syncObject.EnterReadLock();
                    return activeNode.Description;
                }
                finally
                {
                    syncObject.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Open means a non-zero handle in the node. OpenDevice sets it, and CloseDevice resets it
        /// to zero even when the driver's close reports an error, so a failed close still reads as
        /// closed here.
        /// </summary>
        public override bool IsOpen
        {
            get
            {
                try
                {
                    syncObject.EnterReadLock();
                    return activeNode.DeviceHandle != IntPtr.Zero;
                }
                finally
                {
                    syncObject.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Registers the diagnostic commands under the "FTDI" level of the shared interpreter; it
        /// runs once, from the static constructor. Every command that takes an argument requires
        /// "FTDISerial" and compares it against Identifier ignoring case, acting on each registry
        /// entry that matches.
        /// </summary>
        private static void RegisterCmd()
        {
            var cmdLevel = Singleton<Interp>.Instance.FindOrAddLevel("FTDI", "FTDI Library Diagnostics");
            cmdLevel.AddCmd(new Cmd("Active", "Show active devices", ShowDeviceInformation));
            cmdLevel.AddCmd(new Cmd("DriverVersion", "Show driver version", ShowDriverVersion));
            cmdLevel.AddCmd(new Cmd("OpenBySerial", "Open Ftdi device by serial number", OpenDevice, new MandatoryArgument("FTDISerial", "FTDI serial number e.g. AL74KR38")));
            cmdLevel.AddCmd(new Cmd("ModemStatus", "Show Modem status and line status", GetModemStatus, new MandatoryArgument("FTDISerial", "FTDI serial number e.g. AL74KR38")));
            cmdLevel.AddCmd(new Cmd("CyclePort", "Cycle the port. Like a USB un/plug", CyclePort, new MandatoryArgument("FTDISerial", "FTDI serial number e.g. AL74KR38")));
            cmdLevel.AddCmd(new Cmd("GetStatus", "Get device status - chars in Tx/Rx queues, event status", GetDeviceStatus, new MandatoryArgument("FTDISerial", "FTDI serial number e.g. AL74KR38")));
            cmdLevel.AddCmd(new Cmd("ResetDevice", "Reset the device", ResetDevice, new MandatoryArgument("FTDISerial", "FTDI serial number e.g. AL74KR38")));
            cmdLevel.AddCmd(new Cmd("CloseDevice", "Close the device", CloseDevice, new MandatoryArgument("FTDISerial", "FTDI serial number e.g. AL74KR38")));
        }

        /// <summary>
        /// Opens a registered device directly through the driver and writes the handle into its
        /// node. Unlike the instance OpenDevice, it takes no instance lock, skips the
        /// driver-version check and reports failure only on the console. An already open device is
        /// left as it is.
        /// </summary>
        private static void OpenDevice(UserArgumentValues cmd)
        {
            cmd.GetValueForArgument("FTDISerial", out string serial);

            lock (FtdiDevices)
            {
                foreach (var device in FtdiDevices)
                {
                    // The comparison ignores case, so "al74kr38" matches a device registered as
                    // "AL74KR38". Identifier briefly takes that device's read lock while the
                    // registry lock is held.
                    if (device.Identifier.Equals(serial, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!device.IsOpen)
                        {
#pragma warning disable CC0022 // Should dispose object
                            var ftStatus = FtdiDriver.OpenBySerialNumber(device.Identifier, out device.activeNode.DeviceHandle);
#pragma warning restore CC0022 // Should dispose object
                            if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                            {
                                Console.WriteLine($@"Failed to open {serial} FT_STATUS {ftStatus}");
                            }

                        }
                        else
                        {
                            Console.WriteLine($@"Device {serial} is already open.");
                        }
                    }
                }
            }
        }

        private static void GetModemStatus(UserArgumentValues cmd)
        {
            cmd.GetValueForArgument("FTDISerial", out string serial);

            lock (FtdiDevices)
            {
                foreach (var device in FtdiDevices)
                {
                    if (device.Identifier.Equals(serial, StringComparison.OrdinalIgnoreCase))
                    {
#pragma warning disable CC0022 // Should dispose object
                        // Asks for the combined line and modem status. On failure the method
                        // returns at once, so no later registry entries are checked.
                        var ftStatus = FtdiDriver.GetLineAndModemStatus(device.activeNode.DeviceHandle, out uint status);
#pragma warning restore CC0022 // Should dispose object
                        if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                        {
                            Console.WriteLine($@"Failed to get modem status for device {device.Identifier}");

                            return;
                        }

                        // Each flag below tests a single bit of status: the modem flags use bits
                        // in the low byte and the line flags use bits in the next byte. For status
                        // 0x00000230, CTS, DSR and OE come out true and the rest come out false.
                        Console.WriteLine($@"status for {device.Identifier} is 0x{status:X8}");
                        // modem status bits
                        bool DCTS = ((status & (0x10)) == (0x10));
                        bool RXD = ((status & (0x20)) == (0x20));
                        bool RI = ((status & (0x40)) == (0x40));
                        bool RLSD = ((status & (0x80)) == (0x80));
                        // Line status bits
                        bool OE = ((status & (0x200)) == (0x200));
                        bool PE = ((status & (0x400)) == (0x400));
                        bool FE = ((status & (0x800)) == (0x800));
                        bool BI = ((status & (0x1000)) == (0x1000));
                        Console.WriteLine("Modem status: ");
                        // The printed labels differ from the variable names: DCTS is shown as CTS,
                        // RXD as DSR and RLSD as DCD.
                        Console.WriteLine($@"CTS : {DCTS}, DSR : {RXD}, RI : {RI}, DCD: {RLSD}");
                        Console.WriteLine("Line Status: ");
                        Console.WriteLine($@"OE : {OE}, PE : {PE}, FE : {FE}, BI : {BI}");
                    }
                }
            }
        }

        /// <summary>
        /// Cycles the matching device's port through its current handle and prints the returned
        /// status whatever it is. The node's handle is not changed here.
        /// </summary>
        private static void CyclePort(UserArgumentValues cmd)
        {
            cmd.GetValueForArgument("FTDISerial", out string serial);

            lock (FtdiDevices)
            {
                foreach (var device in FtdiDevices)
                {
                    if (device.Identifier.Equals(serial, StringComparison.OrdinalIgnoreCase))
                    {
#pragma warning disable CC0022 // Should dispose object
                        FtdiDriver.FT_STATUS ftStatus = FtdiDriver.CyclePort(device.activeNode.DeviceHandle);
#pragma warning restore CC0022 // Should dispose object
                        Console.WriteLine($@"Cycle port command returns {ftStatus}");
                    }
                }
            }
        }

        private static void GetDeviceStatus(UserArgumentValues cmd)
        {
            cmd.GetValueForArgument("FTDISerial", out string serial);
            lock (FtdiDevices)
            {
                foreach (var device in FtdiDevices)
                {
                    if (device.Identifier.Equals(serial, StringComparison.OrdinalIgnoreCase))
                    {
#pragma warning disable CC0022 // Should dispose object
                        FtdiDriver.FT_STATUS ftStatus = FtdiDriver.GetStatus(device.activeNode.DeviceHandle, out uint rxBytes, out uint txBytes, out FtdiDriver.FT_EVENT_FLAGS eventStatus);
#pragma warning restore CC0022 // Should dispose object

                        // When GetStatus fails, the error line is printed and the status line
                        // below is still printed after it.
                        if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                        {
                            Console.WriteLine($@"Unable to GetStatus. Error code {ftStatus}");
                        }

                        Console.WriteLine($@"Status for device {device.Identifier} bytes in rx:{rxBytes}, bytes in tx:{txBytes}, event status {eventStatus}");
                    }
                }
            }
        }

        /// <summary>
        /// Resets the matching device through its current handle. Only a failure is reported, and
        /// the handle stays in the node.
        /// </summary>
        private static void ResetDevice(UserArgumentValues cmd)
        {
            cmd.GetValueForArgument("FTDISerial", out string serial);

            lock (FtdiDevices)
            {
                foreach (var device in FtdiDevices)
                {
                    if (device.Identifier.Equals(serial, StringComparison.OrdinalIgnoreCase))
                    {
#pragma warning disable CC0022 // Should dispose object
                        FtdiDriver.FT_STATUS ftStatus = FtdiDriver.ResetDevice(device.activeNode.DeviceHandle);
#pragma warning restore CC0022 // Should dispose object

                        if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                        {
                            Console.WriteLine($@"Unable to reset device. Error code {ftStatus}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the matching device's handle through the driver but does not reset the handle
        /// value in its node, so IsOpen still returns true for that device afterwards. The instance
        /// CloseDevice is the method that also zeroes the handle.
        /// </summary>
        private static void CloseDevice(UserArgumentValues cmd)
        {
            cmd.GetValueForArgument("FTDISerial", out string serial);

            lock (FtdiDevices)
            {
                foreach (var device in FtdiDevices)
                {
                    if (device.Identifier.Equals(serial, StringComparison.OrdinalIgnoreCase))
                    {
#pragma warning disable CC0022 // Should dispose object
                        FtdiDriver.FT_STATUS ftStatus = FtdiDriver.Close(device.activeNode.DeviceHandle);
#pragma warning restore CC0022 // Should dispose object
                        if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                        {
                            Console.WriteLine($@"Unable to close device. Error code {ftStatus}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reading the driver version needs an open handle, so the version is read through the
        /// first open device found in the registry.
        /// </summary>
        private static void ShowDriverVersion()
        {
            lock (FtdiDevices)
            {
                // Get the driver version from the first open device we find.
                var openDevice = FtdiDevices.Find(device => device.IsOpen);
                if (openDevice == null)
                {
                    Console.WriteLine(@"There must be at least one open active device to determine the driver version...");
                    return;
                }

                // IsOpen is read again because another thread may close the device between the
                // Find and this check; the registry lock does not cover the instance handle. The
                // else branch reports that case.
                if (openDevice.IsOpen)
                {
                    var ftStatus = openDevice.GetDriverVersion(out string driverVersion);
                    if (ftStatus == FtdiDriver.FT_STATUS.FT_OK)
                    {
                        Console.WriteLine(@"Driver version " + driverVersion);
                    }
                    else
                    {
                        Console.WriteLine($"Failed to get driver version: {ftStatus}");
                    }
                }
                else
                {
                    Console.WriteLine(@"The found open device was no longer open when we came to get the driver version...");
                }
            }
        }
        /// <summary>
        /// Returns FT_INVALID_HANDLE without calling the driver when the device is closed, and
        /// otherwise passes on any driver error. The out string stays null unless the call
        /// succeeds. The method takes the read lock, and the recursive lock lets OpenDevice enter
        /// it while already holding the write lock.
        /// </summary>
        private FtdiDriver.FT_STATUS GetDriverVersion(out string driverVersion)
        {
            try
            {
                syncObject.EnterReadLock();

                ftdiTraceSource.TraceEvent(TraceEventType.Verbose, "Getting ftdi driver version for device {0}", ToString());

                driverVersion = null;
                if (IsOpen)
                {
                    var ftStatus = FtdiDriver.GetDriverVersion(activeNode.DeviceHandle, out uint driverVersionHex);
                    if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                    {
                        return ftStatus;
                    }

                    // The driver's packed value is split into three bytes, each printed in
                    // lowercase hex without padding, and the top byte is ignored. For example,
                    // 0x00021216 becomes "2.12.16".
                    driverVersion = $"{(driverVersionHex >> 16) & 0xff:x}.{(driverVersionHex >> 8) & 0xff:x}.{driverVersionHex & 0xff:x}";
                    ftdiTraceSource.TraceEvent(TraceEventType.Verbose, "Device {0} got driver version [{1}]", Identifier, driverVersion);
                    return FtdiDriver.FT_STATUS.FT_OK;
                }

                ftdiTraceSource.TraceEvent(TraceEventType.Warning, "Device {0} failed to GetDriverVersion because device was not open", Identifier);
                return FtdiDriver.FT_STATUS.FT_INVALID_HANDLE;
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }

        /// <summary>
        /// Lists each registered device, open or not, with its node text and its open state. An
        /// empty registry prints only the notice.
        /// </summary>
        private static void ShowDeviceInformation()
        {
            lock (FtdiDevices)
            {
                if (FtdiDevices.Count == 0)
                {
                    Console.WriteLine("There are no active devices.");
                }

                foreach (var device in FtdiDevices)
                {
                    Console.WriteLine($@"  [{device.activeNode}] is open {device.IsOpen} ");
                }
            }
        }

        #endregion

        /// <summary>
        /// Outside code can obtain an instance only through this factory, because the constructor
        /// is private. The serial is matched exactly (case-sensitive, unlike the console commands).
        /// A match is refreshed in place and returned, so callers get the same object, with any
        /// open handle, each time a device list reports that serial. Locks are taken in the order
        /// registry, then the instance's write lock inside UpdateDevice, the same order the console
        /// commands use.
        /// </summary>
        public static FtdiDeviceCommunication GetInstanceForDeviceNodeAndUpdate(FtdiDriver.FT_DEVICE_LIST_INFO_NODE ftdiNode)
        {
            ftdiTraceSource.TraceEvent(TraceEventType.Verbose, "GetInstanceForDeviceNodeAndUpdate for ftdiNode {0}", ftdiNode);
            lock (FtdiDevices)
            {
                foreach (var device in FtdiDevices)
                {
                    if (device.Identifier == ftdiNode.SerialNumber)
                    {
                        ftdiTraceSource.TraceEvent(TraceEventType.Verbose, "GetInstanceForDeviceNodeAndUpdate found device with matching serial {0}", ftdiNode.SerialNumber);
                        device.UpdateDevice(ftdiNode);
                        return device;
                    }
                }
            }

            // The new instance is created after the registry lock is released, and its constructor
            // takes that lock again to add itself.
            ftdiTraceSource.TraceEvent(TraceEventType.Verbose, "Creating a new Ftdi device communication for {0}", ftdiNode.SerialNumber);
            return new FtdiDeviceCommunication(ftdiNode);
        }

        /// <summary>
        /// Copies description, flags, ID, location and type from a fresh device-list node field by
        /// field, tracing each change. DeviceHandle is not copied, so an open device stays open
        /// across a refresh. A node with a different serial is logged as an error and changes
        /// nothing. The write lock keeps readers from seeing a half-updated node.
        /// </summary>
        private void UpdateDevice(FtdiDriver.FT_DEVICE_LIST_INFO_NODE ftdiNode)
        {
            PriroraAssert.Assert(ftdiNode != null, "UpdateDevice Ftdi node was invalid.");
            try
            {
                syncObject.EnterWriteLock();

                ftdiTraceSource.TraceEvent(TraceEventType.Verbose, "UpdateDevice {0} with ftdiNode {1}", activeNode, ftdiNode);

                if (activeNode.SerialNumber == ftdiNode.SerialNumber)
                {
                    if (activeNode.Description != ftdiNode.Description)
                    {
                        ftdiTraceSource.TraceInformation($"UpdateDevice: Update Description for {activeNode.SerialNumber} from \"{activeNode.Description}\" to \"{ftdiNode.Description}\"");
                        activeNode.Description = ftdiNode.Description;
                    }

                    if (activeNode.Flags != ftdiNode.Flags)
                    {
                        ftdiTraceSource.TraceInformation($"UpdateDevice: Update Flags for {activeNode.SerialNumber} from {activeNode.Flags} to {ftdiNode.Flags}");
                        activeNode.Flags = ftdiNode.Flags;
                    }

                    if (activeNode.ID != ftdiNode.ID)
                    {
                        ftdiTraceSource.TraceInformation($"UpdateDevice: Update ID for {activeNode.SerialNumber} from {activeNode.ID} to {ftdiNode.ID}");
                        activeNode.ID = ftdiNode.ID;
                    }

                    if (activeNode.LocationId != ftdiNode.LocationId)
                    {
                        ftdiTraceSource.TraceEvent(TraceEventType.Verbose, 0, $"UpdateDevice: Update LocId for {activeNode.SerialNumber} from 0x{activeNode.LocationId:x8} to 0x{ftdiNode.LocationId:x8}");
                        activeNode.LocationId = ftdiNode.LocationId;
                    }

                    if (activeNode.Type != ftdiNode.Type)
                    {
                        ftdiTraceSource.TraceInformation($"UpdateDevice: Update LocId for {activeNode.SerialNumber} from {activeNode.Type} to {ftdiNode.Type}");
                        activeNode.Type = ftdiNode.Type;
                    }
                }
                else
                {
                    ftdiTraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDevice: Attempt to update a device {0} with a different serial number {1}", activeNode.SerialNumber, ftdiNode.SerialNumber);
                }
            }
            finally
            {
                syncObject.ExitWriteLock();
            }
        }

        /// <summary>
        /// Opens the device by serial and stores the handle in the node while holding the write
        /// lock. On failure the handle is expected to stay zero. On Windows variants the driver
        /// version is also read; if that fails, the device is closed again and false is returned,
        /// so true on Windows means the version was obtained. GetDriverVersion and CloseDevice lock
        /// again inside this method, which works only because the lock supports recursion.
        /// </summary>
        public override bool OpenDevice()
        {
            try
            {
                syncObject.EnterWriteLock();

                ftdiTraceSource.TraceEvent(TraceEventType.Verbose, "Opening device {0} ", activeNode);
                var ftStatus = FtdiDriver.OpenBySerialNumber(activeNode.SerialNumber, out activeNode.DeviceHandle);
                if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                {
                    ftdiTraceSource.TraceInformation($"OpenDevice: Failed to open device {activeNode.SerialNumber}: {ftStatus}, Handle: [{activeNode.DeviceHandle}]");
                    PriroraAssert.Assert(activeNode.DeviceHandle == IntPtr.Zero, $"Device open failed but returned a non zero device handle {activeNode.DeviceHandle}");
                    return false;
                }

                // Stays null on non-Windows platforms, so the trace below leaves out the version
                // part.
                string driverVersion = null;
                if (ProcessUtil.SoftwarePlatform.IsWindowsVariant())
                {
                    ftStatus = GetDriverVersion(out driverVersion);
                    if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                    {
                        ftdiTraceSource.TraceInformation($"OpenDevice: Failed to get driver version for device {activeNode.SerialNumber}: {ftStatus}");
                        CloseDevice();
                        return false;
                    }
                }

                ftdiTraceSource.TraceInformation($"OpenDevice: Device {activeNode.SerialNumber} opened with handle {activeNode.DeviceHandle} {(driverVersion == null ? "" : $"Driver version {driverVersion}")}");
                return true;
            }
            finally
            {
                syncObject.ExitWriteLock();
            }
        }
        // ReSharper disable once UnusedMethodReturnValue.Global
        public override bool CloseDevice()
        {
            try
            {
                // Returns false both when the handle is already zero and when the driver's close
                // fails; only a successful close returns true.
                syncObject.EnterWriteLock();
                ftdiTraceSource.TraceEvent(TraceEventType.Verbose, "CloseDevice for {0} ", activeNode);
                if (activeNode.DeviceHandle == IntPtr.Zero)
                {
                    ftdiTraceSource.TraceInformation($"CloseDevice: Device {activeNode.SerialNumber} was already closed.");
                    return false;
                }

                ftdiTraceSource.TraceInformation($"CloseDevice: Closing device {activeNode.SerialNumber} with handle {activeNode.DeviceHandle}");
                var ftStatus = FtdiDriver.Close(activeNode.DeviceHandle);
                // The handle is cleared before the status is checked, so even after a failed close
                // the instance reads as closed and a later OpenDevice can try again.
                activeNode.DeviceHandle = IntPtr.Zero;
                if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                {
                    ftdiTraceSource.TraceEvent(TraceEventType.Warning, 0, $"Ftdi Device Error Close: {ftStatus} for {activeNode.SerialNumber}");
                    return false;
                }

                ftdiTraceSource.TraceInformation($"Ftdi device {activeNode.SerialNumber} closed.");
                return true;
            }
            finally
            {
                syncObject.ExitWriteLock();
            }
        }

        /// <summary>
        /// Only the fourteen listed rates map to a driver constant. Any other value, such as
        /// 250000, falls back to 115200 with an information trace, and SetBaudRate then reports
        /// success for the fallback rate.
        /// </summary>
        private FtdiDriver.FT_BAUD_RATE ConvertBaudRateToFtdi(uint baudRate)
        {
            switch (baudRate)
            {
                case 300:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_300;
                case 600:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_600;
                case 1200:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_1200;
                case 2400:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_2400;
                case 4800:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_4800;
                case 9600:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_9600;
                case 14400:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_14400;
                case 19200:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_19200;
                case 38400:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_38400;
                case 57600:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_57600;
                case 115200:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_115200;
                case 230400:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_230400;
                case 460800:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_460800;
                case 921600:
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_921600;
                default:
                    ftdiTraceSource.TraceInformation($"Unable to convert {baudRate} to FTDI baud rate. Defaulting to {FtdiDriver.FT_BAUD_RATE.FT_BAUD_115200}.");
                    return FtdiDriver.FT_BAUD_RATE.FT_BAUD_115200;
            }
        }

        /// <summary>
        /// Asserts an open handle, then sets the converted rate; the result is true only on FT_OK.
        /// </summary>
        public override bool SetBaudRate(uint baudRate)
        {
            try
            {
                syncObject.EnterReadLock();
                PriroraAssert.Assert(activeNode.DeviceHandle != IntPtr.Zero, "Invalid Ftdi device handle when setting baud rate.");
                var ftBaudRate = ConvertBaudRateToFtdi(baudRate);
                var fTstatus = FtdiDriver.SetBaudRate(activeNode.DeviceHandle, ftBaudRate);
                return fTstatus == FtdiDriver.FT_STATUS.FT_OK;
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }

        /// <summary>
        /// Writes numBytes from buffer while holding the read lock plus syncObjectLength, so
        /// writes, reads and rx-count queries on this instance never overlap. Returns false on a
        /// driver error or on a short write, such as 60 of 64 bytes, and numBytesSent still shows
        /// the partial count. An exception is traced, numBytesSent is set to 0 and false is
        /// returned. The read lock is released in every case.
        /// </summary>
        public override bool SendBuffer(byte[] buffer, uint numBytes, out uint numBytesSent)
        {
            try
            {
                syncObject.EnterReadLock();
                // ReSharper disable once InconsistentlySynchronizedField
                lock (syncObjectLength)
                {
                    PriroraAssert.Assert(activeNode.DeviceHandle != IntPtr.Zero, "Ftdi device handle was invalid.");
                    var fTstatus = FtdiDriver.Write(activeNode.DeviceHandle, buffer, numBytes, out numBytesSent);
                    if (fTstatus != FtdiDriver.FT_STATUS.FT_OK)
                    {
                        ftdiTraceSource.TraceEvent(TraceEventType.Warning, $"SendBuffer device {activeNode.SerialNumber} write failed: {fTstatus}. Claimed {numBytesSent} of {numBytes} written");
                        return false;
                    }

                    if (numBytesSent != numBytes)
                    {
                        ftdiTraceSource.TraceEvent(TraceEventType.Warning, 0, $"SendBuffer device {activeNode.SerialNumber}: Didn't write required number of bytes. Sent {numBytesSent} of {numBytes} total bytes");
                        return false;
                    }

                    ftdiTraceSource.TraceEvent(TraceEventType.Verbose, "SendBuffer for device {0} had {1} bytes written", activeNode.SerialNumber, numBytesSent);
                    return true;
                }
            }
            catch (Exception e)
            {
                ftdiTraceSource.TraceEvent(TraceEventType.Warning, 0, $"SendBytes to device {activeNode.SerialNumber} failed with {e}");
                numBytesSent = 0;
            }
            finally
            {
                syncObject.ExitReadLock();
            }

            return false;
        }

        /// <summary>
        /// Builds a one-line status from the driver's queue counts and event flags, prefixed with
        /// preamble. A GetStatus error becomes part of the returned text rather than an exception
        /// or a false result.
        /// </summary>
        public override string GetDebugString(string preamble)
        {
            try
            {
                syncObject.EnterReadLock();
#pragma warning disable CC0022 // Should dispose object
                var ftStatus = FtdiDriver.GetStatus(activeNode.DeviceHandle, out uint rxBytes, out uint txBytes, out FtdiDriver.FT_EVENT_FLAGS eventStatus);
#pragma warning restore CC0022 // Should dispose object
                if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                {
                    return $"{preamble}FTDI driver unable to GetStatus. Error code {ftStatus}";
                }
                return $"{preamble}Ftdi device {activeNode.SerialNumber} has rx:{rxBytes}, tx:{txBytes}, status {eventStatus}";
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }
        /// <summary>
        /// The rx count is read under syncObjectLength as well, so the query never overlaps a Read
        /// or Write on this instance. On failure numRxBytes is 0 and false is returned, and the
        /// wait loop in ReadByteArray relies on both.
        /// </summary>
        public override bool GetNumRxBytes(out uint numRxBytes)
        {
            try
            {
                syncObject.EnterReadLock();
                // ReSharper disable once InconsistentlySynchronizedField
                lock (syncObjectLength)
                {
#pragma warning disable CC0022 // Should dispose object
                    var ftStatus = FtdiDriver.GetStatus(activeNode.DeviceHandle, out uint rxBytes, out uint txBytes, out FtdiDriver.FT_EVENT_FLAGS eventStatus);
#pragma warning restore CC0022 // Should dispose object
                    if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                    {
                        numRxBytes = 0;
                        ftdiTraceSource.TraceEvent(TraceEventType.Warning, 0, $"Ftdi device {activeNode.SerialNumber} unable to determine the number of rx bytes : {ftStatus}");
                        return false;
                    }

                    numRxBytes = rxBytes;
                    return true;
                }
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }

        /// <summary>
        /// Uses only the read lock, not syncObjectLength, so this query can overlap a Read or Write
        /// on this instance. On failure numTxBytes is 0.
        /// </summary>
        public override bool GetNumTxBytes(out uint numTxBytes)
        {
            try
            {
                syncObject.EnterReadLock();
#pragma warning disable CC0022 // Should dispose object
                var ftStatus = FtdiDriver.GetStatus(activeNode.DeviceHandle, out uint rxBytes, out uint txBytes, out FtdiDriver.FT_EVENT_FLAGS eventStatus);
#pragma warning restore CC0022 // Should dispose object
                if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                {
                    numTxBytes = 0;
                    ftdiTraceSource.TraceEvent(TraceEventType.Warning, 0, $"Ftdi device {activeNode.SerialNumber} unable to determine the number of tx bytes : {ftStatus}");
                    return false;
                }

                numTxBytes = txBytes;
                return true;
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }


        /// <summary>
        /// Purges both the receive and transmit buffers. Unlike Purge, it has no handle assert and
        /// reports failure only in the trace.
        /// </summary>
        public override void ClearIOQueue()
        {
            try
            {
                syncObject.EnterReadLock();
#pragma warning disable CC0022 // Should dispose object
                FtdiDriver.FT_STATUS ftStatus = FtdiDriver.Purge(activeNode.DeviceHandle, FtdiDriver.FT_PURGE_FLAGS.FT_PURGE_RX | FtdiDriver.FT_PURGE_FLAGS.FT_PURGE_TX);
#pragma warning restore CC0022 // Should dispose object
                if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                {
                    ftdiTraceSource.TraceEvent(TraceEventType.Warning, 0, $"Ftdi device {activeNode.SerialNumber} had error {ftStatus} when purging");
                    return;
                }

                ftdiTraceSource.TraceInformation($"Ftdi device {activeNode.SerialNumber} was purged");
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }

        /// <summary>
        /// Waits for the requested count to be queued before reading, polling GetNumRxBytes up to
        /// 10 times at 100 ms intervals, about one second in all. For example, asking for 32 bytes
        /// with 20 queued sleeps all 10 times and returns false. readBuffer is allocated first, so
        /// the caller gets a zero-filled array of the requested length whenever false is returned.
        /// The data is read into a local buffer and copied over only after a complete read.
        /// </summary>
        public override bool ReadByteArray(out byte[] readBuffer, uint numBytesToRead, out uint numBytesRead)
        {
            var waitAttempts = 0;
            numBytesRead = 0;
            readBuffer = new byte[numBytesToRead];
            uint numRxBytes = 0;

            // The loop also ends when the count query fails. numRxBytes is then 0, so the next
            // check rejects any non-zero request. A request for 0 bytes skips the wait entirely.
            while ((waitAttempts < 10) && GetNumRxBytes(out numRxBytes) && (numRxBytes < numBytesToRead))
            {
                waitAttempts++;
                Thread.Sleep(100);
            }

            if (numRxBytes < numBytesToRead)
            {
                ftdiTraceSource.TraceInformation(($"Device {Identifier}: Failed waiting for data after {waitAttempts} attempt(s)"));
                return false;
            }

            var localReadBuffer = new byte[numBytesToRead];

            try
            {
                FtdiDriver.FT_STATUS ftStatus;
                try
                {
                    // The polling above ran without locks, so the locks cover only the Read
                    // itself. Another thread may take queued bytes between the count check and
                    // this point, and a shorter read then fails the count check below.
                    syncObject.EnterReadLock();
                    // ReSharper disable once InconsistentlySynchronizedField
                    lock (syncObjectLength)
                    {
                        ftStatus = FtdiDriver.Read(activeNode.DeviceHandle, localReadBuffer, numBytesToRead, out numBytesRead);
                    }
                }
                finally
                {
                    syncObject.ExitReadLock();
                }

                if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                {
                    ftdiTraceSource.TraceEvent(TraceEventType.Warning, $"ReadByteArray for device {Identifier} failed to read bytes. Reason : {ftStatus}. Read {numBytesRead} of {numBytesToRead} bytes.");
                    return false;
                }

                if (numBytesRead != numBytesToRead)
                {
                    ftdiTraceSource.TraceEvent(TraceEventType.Warning, 0, $"ReadByteArray for device {Identifier}: Didn't read required number of bytes. Read {numBytesRead}, requested {numBytesToRead}");
                    return false;
                }

                Array.Copy(localReadBuffer, 0, readBuffer, 0, numBytesToRead);

                return true;
            }
            catch (Exception e)
            {
                ftdiTraceSource.TraceInformation($"Device {Identifier}: ReadByteArray to device failed with {e}");
                return false;
            }
        }

        /// <summary>
        /// Maps parity, stop bits and word length to the driver's values. One and a half stop bits
        /// and five or six data bits throw NotSupportedException, and an enum value outside the
        /// cases throws ArgumentOutOfRangeException. Both exceptions propagate out of
        /// SetDataCharacteristics after its lock is released.
        /// </summary>
        private FtdiDriver.DeviceDataCharacteristics ConvertLineControlToFtdi(LineControl deviceLineControl)
        {
            var ftDeviceDataCharacteristics = new FtdiDriver.DeviceDataCharacteristics();
            switch (deviceLineControl.Parity)
            {
                case Parity.None:
                    ftDeviceDataCharacteristics.Parity = FtdiDriver.FT_PARITY.FT_PARITY_NONE;
                    break;
                case Parity.Odd:
                    ftDeviceDataCharacteristics.Parity = FtdiDriver.FT_PARITY.FT_PARITY_ODD;
                    break;
                case Parity.Even:
                    ftDeviceDataCharacteristics.Parity = FtdiDriver.FT_PARITY.FT_PARITY_EVEN;
                    break;
                case Parity.Mark:
                    ftDeviceDataCharacteristics.Parity = FtdiDriver.FT_PARITY.FT_PARITY_MARK;
                    break;
                case Parity.Space:
                    ftDeviceDataCharacteristics.Parity = FtdiDriver.FT_PARITY.FT_PARITY_SPACE;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(Parity));
            }

            switch (deviceLineControl.StopBits)
            {
                case StopBits.One:
                    ftDeviceDataCharacteristics.StopBits = FtdiDriver.FT_STOP_BITS.FT_STOP_BITS_1;
                    break;
                case StopBits.OneHalf:
                    throw new NotSupportedException("Ftdi Device doesn't support one half stop bits");
                case StopBits.Two:
                    ftDeviceDataCharacteristics.StopBits = FtdiDriver.FT_STOP_BITS.FT_STOP_BITS_2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceLineControl));
            }

            switch (deviceLineControl.WordLength)
            {
                case WordLength.Five:
                    throw new NotSupportedException("Ftdi Device doesn't support word length of five");
                case WordLength.Six:
                    throw new NotSupportedException("Ftdi Device doesn't support word length of six");
                case WordLength.Seven:
                    ftDeviceDataCharacteristics.WordLength = FtdiDriver.FT_DATA_BITS.FT_BITS_7;
                    break;
                case WordLength.Eight:
                    ftDeviceDataCharacteristics.WordLength = FtdiDriver.FT_DATA_BITS.FT_BITS_8;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return ftDeviceDataCharacteristics;
        }
        /// <summary>
        /// Asserts an open handle, converts the line control and applies it. An unsupported setting
        /// throws before the driver is called, while a driver failure is traced and returns false.
        /// </summary>
        public override bool SetDataCharacteristics(LineControl defaultDeviceDataCharacteristics)
        {
            try
            {
                syncObject.EnterReadLock();
                PriroraAssert.Assert(activeNode.DeviceHandle != IntPtr.Zero, "Invalid Ftdi device handle when setting flow control.");
                var ftDeviceDataCharacteristics = ConvertLineControlToFtdi(defaultDeviceDataCharacteristics);
                var fTstatus = FtdiDriver.SetDataCharacteristics(activeNode.DeviceHandle, ftDeviceDataCharacteristics);
                if (fTstatus != FtdiDriver.FT_STATUS.FT_OK)
                {
                    ftdiTraceSource.TraceEvent(TraceEventType.Error, 0, $"Failed to set flow control with {fTstatus}.");
                }

                return fTstatus == FtdiDriver.FT_STATUS.FT_OK;
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }

        /// <summary>
        /// Copies the XOn and XOff characters whatever the flow type, then maps the type, throwing
        /// ArgumentOutOfRangeException for an unknown one. It takes the read lock again even though
        /// SetFlowControl already holds it, which the recursive lock allows.
        /// </summary>
        private FtdiDriver.DeviceFlowControl ConvertFlowControlToFtdi(FlowControl deviceFlowControl)
        {
            try
            {
                syncObject.EnterReadLock();
                var ftDeviceFlowControl = new FtdiDriver.DeviceFlowControl
                {
                    Xon = deviceFlowControl.XOn,
                    Xoff = deviceFlowControl.XOff
                };
                switch (deviceFlowControl.FlowControlType)
                {
                    case FlowControlType.None:
                        ftDeviceFlowControl.FlowControl = FtdiDriver.FT_FLOW_CONTROL.FT_FLOW_NONE;
                        break;
                    case FlowControlType.RtsCts:
                        ftDeviceFlowControl.FlowControl = FtdiDriver.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS;
                        break;
                    case FlowControlType.DtrDsr:
                        ftDeviceFlowControl.FlowControl = FtdiDriver.FT_FLOW_CONTROL.FT_FLOW_DTR_DSR;
                        break;
                    case FlowControlType.XonXoff:
                        ftDeviceFlowControl.FlowControl = FtdiDriver.FT_FLOW_CONTROL.FT_FLOW_XON_XOFF;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return ftDeviceFlowControl;
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }
        /// <summary>
        /// Applies the converted flow control and returns true only on FT_OK; failures are traced
        /// as errors.
        /// </summary>
        public override bool SetFlowControl(FlowControl defaultDeviceFlowControl)
        {
            try
            {
                syncObject.EnterReadLock();
                PriroraAssert.Assert(activeNode.DeviceHandle != IntPtr.Zero, "Invalid Ftdi device handle when setting flow control.");
                var ftDeviceFlowControl = ConvertFlowControlToFtdi(defaultDeviceFlowControl);
                var fTstatus = FtdiDriver.SetFlowControl(activeNode.DeviceHandle, ftDeviceFlowControl);
                if (fTstatus != FtdiDriver.FT_STATUS.FT_OK)
                {
                    ftdiTraceSource.TraceEvent(TraceEventType.Error, 0, $"Failed to set flow control with {fTstatus}.");
                }

                return fTstatus == FtdiDriver.FT_STATUS.FT_OK;
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }
        /// <summary>
        /// Passes both timeouts in milliseconds to the driver unchanged and returns true only on
        /// FT_OK.
        /// </summary>
        public override bool SetTimeouts(uint defaultReadTimeoutMs, uint defaultWriteTimeoutMs)
        {
            try
            {
                syncObject.EnterReadLock();
                PriroraAssert.Assert(activeNode.DeviceHandle != IntPtr.Zero, "Invalid Ftdi device handle when setting timeouts.");
                var ftStatus = FtdiDriver.SetTimeouts(activeNode.DeviceHandle, defaultReadTimeoutMs, defaultWriteTimeoutMs);
                if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                {
                    ftdiTraceSource.TraceEvent(TraceEventType.Error, 0, $"Failed to set timeouts with {ftStatus}.");
                }

                return ftStatus == FtdiDriver.FT_STATUS.FT_OK;
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }

        /// <summary>
        /// Hands the byte value to the driver unchanged, with no range check here, and returns true
        /// only on FT_OK.
        /// </summary>
        public override bool SetLatencyTimer(byte defaultLatencyMs)
        {
            try
            {
                syncObject.EnterReadLock();
                PriroraAssert.Assert(activeNode.DeviceHandle != IntPtr.Zero, "Invalid Ftdi device handle when setting latency timer.");
                var ftStatus = FtdiDriver.SetLatencyTimer(activeNode.DeviceHandle, defaultLatencyMs);
                if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                {
                    ftdiTraceSource.TraceEvent(TraceEventType.Error, 0, $"Failed to set latency timer. {ftStatus}.");
                }

                return ftStatus == FtdiDriver.FT_STATUS.FT_OK;
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }
        /// <summary>
        /// On other platforms the driver is asked to signal receivedDataEvent when received
        /// characters arrive. On macOS and Linux nothing is registered, yet true is returned.
        /// Callers on those platforms therefore can't depend on incoming data setting the event and
        /// must detect data some other way, such as with GetNumRxBytes.
        /// </summary>
        public override bool RegisterReceivedEvent(AutoResetEvent receivedDataEvent)
        {
            try
            {
                syncObject.EnterReadLock();
                PriroraAssert.Assert(activeNode.DeviceHandle != IntPtr.Zero, "Invalid Ftdi device handle when setting latency timer.");

                FtdiDriver.FT_STATUS ftStatus;
                if (ProcessUtil.SoftwarePlatform.IsMacOS() || ProcessUtil.SoftwarePlatform.IsLinux())
                {
                    ftdiTraceSource.TraceEvent(TraceEventType.Warning, 0, $"RegisterReceivedEvent is currently unsupported in OSX.");
                    ftStatus = FtdiDriver.FT_STATUS.FT_OK;
                }
                else
                {
#pragma warning disable CC0022 // Should dispose object
                    ftStatus = FtdiDriver.SetEventNotification(activeNode.DeviceHandle, FtdiDriver.FT_EVENT_FLAGS.FT_EVENT_RXCHAR, receivedDataEvent);
#pragma warning restore CC0022 // Should dispose object
                    if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                    {
                        ftdiTraceSource.TraceEvent(TraceEventType.Error, 0, $"Failed to set received event with {ftStatus}.");
                    }
                }

                return ftStatus == FtdiDriver.FT_STATUS.FT_OK;
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }
        /// <summary>
        /// Purges the receive and transmit buffers like ClearIOQueue, but asserts an open handle
        /// and returns whether the driver reported FT_OK.
        /// </summary>
        public override bool Purge()
        {
            try
            {
                syncObject.EnterReadLock();
                PriroraAssert.Assert(activeNode.DeviceHandle != IntPtr.Zero, "Invalid Ftdi device handle when setting latency timer.");
                var ftStatus = FtdiDriver.Purge(activeNode.DeviceHandle, FtdiDriver.FT_PURGE_FLAGS.FT_PURGE_RX | FtdiDriver.FT_PURGE_FLAGS.FT_PURGE_TX);
                if (ftStatus != FtdiDriver.FT_STATUS.FT_OK)
                {
                    ftdiTraceSource.TraceEvent(TraceEventType.Error, 0, $"Failed to purge device with {ftStatus}.");
                }

                return ftStatus == FtdiDriver.FT_STATUS.FT_OK;
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }
        /// <summary>
        /// Formats every node field under the read lock, with the location as eight hex digits.
        /// GetDriverVersion calls this method while already holding the lock, which the recursion
        /// policy permits.
        /// </summary>
        public override string ToString()
        {
            try
            {
                syncObject.EnterReadLock();
                return $@"Ftdi Device Serial ""{activeNode.SerialNumber}"", Description ""{activeNode.Description}"", Handle [{activeNode.DeviceHandle}], Location [0x{activeNode.LocationId:x8}] ID {activeNode.ID}, Type {activeNode.Type}, Flags {activeNode.Flags}";
            }
            finally
            {
                syncObject.ExitReadLock();
            }
        }

        /// <summary>
        /// Runs once, before the type is first used. The trace source and the registry are created
        /// before RegisterCmd because the registered handlers lock and walk FtdiDevices.
        /// </summary>
        static FtdiDeviceCommunication()
        {
            ftdiTraceSource = new SeverityTraceSource(nameof(FtdiDeviceCommunication), SourceLevels.Information);
            FtdiDevices = new List<FtdiDeviceCommunication>();
            RegisterCmd();
        }

        /// <summary>
        /// Recursion is required on this lock. OpenDevice holds the write lock while calling
        /// GetDriverVersion and CloseDevice, and GetDriverVersion and SetFlowControl hold the read
        /// lock while calling ToString, Identifier or ConvertFlowControlToFtdi, which lock again.
        /// </summary>
        readonly ReaderWriterLockSlim syncObject = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Private, so instances come only from GetInstanceForDeviceNodeAndUpdate. Each new
        /// instance adds itself to the registry, which keeps it reachable for the console commands
        /// and for later lookups by serial.
        /// </summary>
        FtdiDeviceCommunication(FtdiDriver.FT_DEVICE_LIST_INFO_NODE ftNode)
        {
            activeNode = ftNode;
            ftdiTraceSource.TraceEvent(TraceEventType.Information, 0, $"Created FtdiDeviceCommunication with serial {ftNode.SerialNumber}, description: {ftNode.Description}");
            lock (FtdiDevices)
            {
                FtdiDevices.Add(this);
            }
        }

        /// <summary>
        /// A single trace source shared by every instance and by the static commands.
        /// </summary>
        static readonly SeverityTraceSource ftdiTraceSource;
        /// <summary>
        /// Holds every instance ever created, and this class never removes entries. All access
        /// locks the list object itself.
        /// </summary>
        static readonly List<FtdiDeviceCommunication> FtdiDevices;
        /// <summary>
        /// readonly fixes only the reference. The node's fields, including DeviceHandle, change in
        /// OpenDevice, CloseDevice and UpdateDevice under the write lock, and in the static
        /// OpenDevice command without it.
        /// </summary>
        readonly FtdiDriver.FT_DEVICE_LIST_INFO_NODE activeNode;
        /// <summary>
        /// Serializes the driver Read, the Write and the rx-count GetStatus on this instance, since
        /// those callers hold only the read lock, which several threads can share at once.
        /// </summary>
        readonly object syncObjectLength = new object();
    }
}
