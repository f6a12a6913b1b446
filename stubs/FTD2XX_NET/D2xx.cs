// Stand-in for FTDI's native D2XX library (ftd2xx.dll, libftd2xx.so), which no package registry
// serves. It holds the C functions that the project's own wrapper of that library (029's FtdiDriver)
// forwards to: device list, open by serial number, close, line settings, read, write, queue status
// and purge, over the same stand-in bus (FtdiBus) as the managed wrapper. Handles are numbers it hands
// out; the statuses are the driver's codes.

using System;
using System.Collections.Generic;
using System.Text;

namespace FTD2XX_NET
{
    /// <summary>
    /// The native D2XX functions, on the devices attached to the stand-in bus.
    /// </summary>
    public static class D2xx
    {
        private const uint FT_OK = 0;
        private const uint FT_INVALID_HANDLE = 1;
        private const uint FT_DEVICE_NOT_FOUND = 2;
        private const uint FT_DEVICE_NOT_OPENED = 3;
        private const uint FT_IO_ERROR = 4;
        private const uint FT_INVALID_PARAMETER = 6;
        private const uint FT_INVALID_BAUD_RATE = 7;
        private const uint FT_INVALID_ARGS = 16;

        private const uint OpenBySerialNumber = 1;
        private const uint ListNumberOnly = 0x80000000;
        private const uint FlagOpened = 1;
        private const uint DeviceUnknown = 3;
        private const uint EventRxChar = 1;
        private const uint PurgeRx = 1;

        private static readonly Dictionary<long, FtdiDevice> handles = new Dictionary<long, FtdiDevice>();
        private static long lastHandle;

        /// <summary>
        /// The devices as the last FT_CreateDeviceInfoList found them; FT_GetDeviceInfoDetail
        /// indexes this list.
        /// </summary>
        private static FtdiDevice[] deviceInfoList = new FtdiDevice[0];

        /// <summary>
        /// Only the count form (FT_LIST_NUMBER_ONLY) is offered.
        /// </summary>
        public static uint FT_ListDevices(out uint numDevs, IntPtr unused, uint flags)
        {
            numDevs = 0;
            if (flags != ListNumberOnly)
                return FT_INVALID_ARGS;
            numDevs = (uint) FtdiBus.Devices().Length;
            return FT_OK;
        }

        public static uint FT_CreateDeviceInfoList(out uint numDevs)
        {
            lock (handles)
            {
                deviceInfoList = FtdiBus.Devices();
                numDevs = (uint) deviceInfoList.Length;
            }
            return FT_OK;
        }

        /// <summary>
        /// The stand-in bus has no USB ports or product ids, so a device's id and location are 0
        /// and its type is unknown; its handle is the one it is open on, or zero.
        /// </summary>
        public static uint FT_GetDeviceInfoDetail(uint index, out uint flags, out uint type, out uint id, out uint locationId,
                                                  StringBuilder serialNumber, StringBuilder description, out IntPtr handle)
        {
            flags = 0;
            type = DeviceUnknown;
            id = 0;
            locationId = 0;
            handle = IntPtr.Zero;
            lock (handles)
            {
                if (index >= deviceInfoList.Length)
                    return FT_DEVICE_NOT_FOUND;
                FtdiDevice device = deviceInfoList[index];
                foreach (KeyValuePair<long, FtdiDevice> open in handles)
                {
                    if (open.Value == device)
                    {
                        handle = new IntPtr(open.Key);
                        flags = FlagOpened;
                    }
                }
                serialNumber.Clear().Append(device.SerialNumber);
                description.Clear().Append(device.Description);
            }
            return FT_OK;
        }

        /// <summary>
        /// Opens an attached device by its serial number, the one way of opening that is offered. A
        /// device that is open already cannot be opened again.
        /// </summary>
        public static uint FT_OpenEx(string serialNumber, uint flags, out IntPtr handle)
        {
            handle = IntPtr.Zero;
            if (flags != OpenBySerialNumber)
                return FT_INVALID_PARAMETER;
            FtdiDevice device = FtdiBus.Find(serialNumber);
            if (device == null)
                return FT_DEVICE_NOT_FOUND;
            if (!device.TryOpen())
                return FT_DEVICE_NOT_OPENED;
            lock (handles)
            {
                lastHandle++;
                handles.Add(lastHandle, device);
                handle = new IntPtr(lastHandle);
            }
            return FT_OK;
        }

        public static uint FT_Close(IntPtr handle)
        {
            FtdiDevice device;
            lock (handles)
            {
                if (!handles.TryGetValue(handle.ToInt64(), out device))
                    return FT_INVALID_HANDLE;
                handles.Remove(handle.ToInt64());
            }
            device.Release();
            return FT_OK;
        }

        public static uint FT_SetBaudRate(IntPtr handle, uint baudRate)
        {
            uint status = Find(handle, out FtdiDevice device);
            if (status != FT_OK)
                return status;
            if (baudRate == 0)
                return FT_INVALID_BAUD_RATE;
            device.BaudRate = baudRate;
            return FT_OK;
        }

        /// <summary>
        /// Seven or eight data bits, one or two stop bits (codes 0 and 2), parity none, odd, even,
        /// mark or space (0 to 4).
        /// </summary>
        public static uint FT_SetDataCharacteristics(IntPtr handle, byte wordLength, byte stopBits, byte parity)
        {
            uint status = Find(handle, out FtdiDevice device);
            if (status != FT_OK)
                return status;
            if ((wordLength != 7 && wordLength != 8) || (stopBits != 0 && stopBits != 2) || parity > 4)
                return FT_INVALID_PARAMETER;
            device.WordLength = wordLength;
            device.StopBits = stopBits;
            device.Parity = parity;
            return FT_OK;
        }

        public static uint FT_SetFlowControl(IntPtr handle, ushort flowControl, byte xon, byte xoff)
        {
            uint status = Find(handle, out FtdiDevice device);
            if (status != FT_OK)
                return status;
            device.FlowControl = flowControl;
            return FT_OK;
        }

        /// <summary>
        /// The device answers at once, so the timeouts only need to be accepted.
        /// </summary>
        public static uint FT_SetTimeouts(IntPtr handle, uint readTimeoutMs, uint writeTimeoutMs)
        {
            return Find(handle, out FtdiDevice device);
        }

        /// <summary>
        /// Bytes reach the host as soon as the device sends them, so the latency only needs to be
        /// accepted.
        /// </summary>
        public static uint FT_SetLatencyTimer(IntPtr handle, byte latencyMs)
        {
            return Find(handle, out FtdiDevice device);
        }

        /// <summary>
        /// Written bytes reach the device at once, so only the receive queue can be purged.
        /// </summary>
        public static uint FT_Purge(IntPtr handle, uint purgeFlags)
        {
            uint status = Find(handle, out FtdiDevice device);
            if (status != FT_OK)
                return status;
            if ((purgeFlags & PurgeRx) != 0)
                device.PurgeReceive();
            return FT_OK;
        }

        /// <summary>
        /// Sends the first numBytesToWrite bytes of buffer to the device.
        /// </summary>
        public static uint FT_Write(IntPtr handle, byte[] buffer, uint numBytesToWrite, out uint numBytesWritten)
        {
            numBytesWritten = 0;
            uint status = FindAttached(handle, out FtdiDevice device);
            if (status != FT_OK)
                return status;
            byte[] data = new byte[numBytesToWrite];
            Array.Copy(buffer, data, numBytesToWrite);
            device.HostWrote(data);
            numBytesWritten = numBytesToWrite;
            return FT_OK;
        }

        /// <summary>
        /// Reads up to numBytesToRead of the bytes the device has sent; fewer when fewer are there,
        /// as when the driver's read times out.
        /// </summary>
        public static uint FT_Read(IntPtr handle, byte[] buffer, uint numBytesToRead, out uint numBytesRead)
        {
            numBytesRead = 0;
            uint status = FindAttached(handle, out FtdiDevice device);
            if (status != FT_OK)
                return status;
            numBytesRead = (uint) device.HostRead(buffer, (int) numBytesToRead);
            return FT_OK;
        }

        public static uint FT_GetQueueStatus(IntPtr handle, out uint rxBytes)
        {
            rxBytes = 0;
            uint status = FindAttached(handle, out FtdiDevice device);
            if (status != FT_OK)
                return status;
            rxBytes = (uint) device.ReceiveCount;
            return FT_OK;
        }

        /// <summary>
        /// Nothing waits to be sent; the receive event is pending while received bytes wait.
        /// </summary>
        public static uint FT_GetStatus(IntPtr handle, out uint rxBytes, out uint txBytes, out uint eventStatus)
        {
            txBytes = 0;
            eventStatus = 0;
            uint status = FT_GetQueueStatus(handle, out rxBytes);
            if (status == FT_OK && rxBytes > 0)
                eventStatus = EventRxChar;
            return status;
        }

        private static uint Find(IntPtr handle, out FtdiDevice device)
        {
            lock (handles)
                return handles.TryGetValue(handle.ToInt64(), out device) ? FT_OK : FT_INVALID_HANDLE;
        }

        private static uint FindAttached(IntPtr handle, out FtdiDevice device)
        {
            uint status = Find(handle, out device);
            if (status == FT_OK && !device.Attached)
                return FT_IO_ERROR;
            return status;
        }
    }
}
