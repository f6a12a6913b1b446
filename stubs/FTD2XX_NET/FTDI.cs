// Stand-in for the FTDI class of FTDI's managed D2XX wrapper (FTD2XX_NET), which no package registry
// serves. It holds the members the project's code calls; a handle opens a device that a test has
// attached to the stand-in bus (FtdiBus) and moves bytes to and from it, as the driver does.

using System;
using System.Threading;

namespace FTD2XX_NET
{
    /// <summary>
    /// One handle on an FTDI device, opened by serial number.
    /// </summary>
    public class FTDI
    {
        /// <summary>
        /// The driver's status codes, with the driver's values.
        /// </summary>
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE = 1,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3,
            FT_IO_ERROR = 4,
            FT_OTHER_ERROR = 17
        }

        /// <summary>
        /// Event mask bit: characters received.
        /// </summary>
        private const uint EventRxChar = 1;

        /// <summary>
        /// Purge mask bit: the receive buffer. Written bytes reach the device at once, so there is
        /// no transmit buffer to purge.
        /// </summary>
        private const uint PurgeRx = 1;

        /// <summary>
        /// One entry of the device list.
        /// </summary>
        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
            public string Description;
        }

        private FtdiDevice device;

        public bool IsOpen
        {
            get { return device != null; }
        }

        /// <summary>
        /// Opens the attached device with this serial number. A device that another handle holds
        /// open cannot be opened again.
        /// </summary>
        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            if (device != null)
                return FT_STATUS.FT_OTHER_ERROR;
            FtdiDevice found = FtdiBus.Find(serialnumber);
            if (found == null)
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            if (!found.TryOpen())
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            device = found;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// How many devices the bus holds; no handle needs to be open.
        /// </summary>
        public FT_STATUS GetNumberOfDevices(ref UInt32 devcount)
        {
            devcount = (uint) FtdiBus.Devices().Length;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Fills devicelist with the devices the bus holds, as many as it has room for.
        /// </summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            FtdiDevice[] attached = FtdiBus.Devices();
            for (int i = 0; i < attached.Length && i < devicelist.Length; i++)
                devicelist[i] = new FT_DEVICE_INFO_NODE { SerialNumber = attached[i].SerialNumber, Description = attached[i].Description };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            device.Release();
            device = null;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// The device answers at once, so the timeouts only need to be accepted.
        /// </summary>
        public FT_STATUS SetTimeouts(UInt32 ReadTimeout, UInt32 WriteTimeout)
        {
            return device == null ? FT_STATUS.FT_INVALID_HANDLE : FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Bytes reach the host as soon as the device sends them, so the latency only needs to be
        /// accepted.
        /// </summary>
        public FT_STATUS SetLatency(byte Latency)
        {
            return device == null ? FT_STATUS.FT_INVALID_HANDLE : FT_STATUS.FT_OK;
        }

        /// <summary>
        /// With the receive bit in the mask, the event is set whenever the device sends bytes.
        /// </summary>
        public FT_STATUS SetEventNotification(UInt32 eventmask, EventWaitHandle eventhandle)
        {
            if (device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            device.SetReceiveEvent((eventmask & EventRxChar) != 0 ? eventhandle : null);
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Purge(UInt32 purgemask)
        {
            if (device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            if ((purgemask & PurgeRx) != 0)
                device.PurgeReceive();
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Sends the first numBytesToWrite bytes of dataBuffer to the device.
        /// </summary>
        public FT_STATUS Write(byte[] dataBuffer, Int32 numBytesToWrite, ref UInt32 numBytesWritten)
        {
            numBytesWritten = 0;
            if (device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            if (!device.Attached)
                return FT_STATUS.FT_IO_ERROR;
            byte[] data = new byte[numBytesToWrite];
            Array.Copy(dataBuffer, data, numBytesToWrite);
            device.HostWrote(data);
            numBytesWritten = (uint) numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Reads up to numBytesToRead of the bytes the device has sent; fewer when fewer are there,
        /// as when the driver's read times out.
        /// </summary>
        public FT_STATUS Read(byte[] dataBuffer, UInt32 numBytesToRead, ref UInt32 numBytesRead)
        {
            numBytesRead = 0;
            if (device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            if (!device.Attached)
                return FT_STATUS.FT_IO_ERROR;
            numBytesRead = (uint) device.HostRead(dataBuffer, (int) numBytesToRead);
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref UInt32 RxQueue)
        {
            RxQueue = 0;
            if (device == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            if (!device.Attached)
                return FT_STATUS.FT_IO_ERROR;
            RxQueue = (uint) device.ReceiveCount;
            return FT_STATUS.FT_OK;
        }
    }
}
