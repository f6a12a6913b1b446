// Stand-in for the USB bus that the D2XX driver finds FTDI devices on. It holds no devices until a
// test attaches one; the stand-in FTDI handle opens the attached devices by serial number and moves
// bytes between the host and the device here.

using System;
using System.Collections.Generic;
using System.Threading;

namespace FTD2XX_NET
{
    /// <summary>
    /// The devices attached to the stand-in bus: none until a test attaches one.
    /// </summary>
    public static class FtdiBus
    {
        private static readonly List<FtdiDevice> devices = new List<FtdiDevice>();

        /// <summary>
        /// Attaches a device with this serial number, which FTDI.OpenBySerialNumber then opens.
        /// </summary>
        public static FtdiDevice Attach(string serialNumber)
        {
            lock (devices)
            {
                if (devices.Exists(device => device.SerialNumber == serialNumber))
                    throw new InvalidOperationException("A device with serial number " + serialNumber + " is already attached.");
                var attached = new FtdiDevice(serialNumber);
                devices.Add(attached);
                return attached;
            }
        }

        internal static FtdiDevice Find(string serialNumber)
        {
            lock (devices)
                return devices.Find(device => device.SerialNumber == serialNumber);
        }

        internal static FtdiDevice[] Devices()
        {
            lock (devices)
                return devices.ToArray();
        }

        internal static void Remove(FtdiDevice device)
        {
            lock (devices)
                devices.Remove(device);
        }
    }

    /// <summary>
    /// The device side of one attached FTDI device: what the host wrote to it, and the bytes it
    /// sends to the host.
    /// </summary>
    public class FtdiDevice
    {
        private readonly Queue<byte> toHost = new Queue<byte>();
        private readonly List<byte> fromHost = new List<byte>();
        private EventWaitHandle receiveEvent;
        private bool open;

        internal FtdiDevice(string serialNumber)
        {
            SerialNumber = serialNumber;
            Attached = true;
        }

        public string SerialNumber { get; private set; }

        /// <summary>
        /// The product description the device list reports for it.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// False once the device is unplugged: the handles open on it then fail their transfers.
        /// </summary>
        public bool Attached { get; private set; }

        /// <summary>
        /// The line settings the host last gave the device through the native library (D2xx): the
        /// baud rate, the word length in bits, the stop bits and parity codes and the flow control
        /// mode, as the driver takes them.
        /// </summary>
        public uint BaudRate { get; internal set; }

        public byte WordLength { get; internal set; }

        public byte StopBits { get; internal set; }

        public byte Parity { get; internal set; }

        public ushort FlowControl { get; internal set; }

        /// <summary>
        /// Called with each block the host writes, e.g. to send the device's answer.
        /// </summary>
        public Action<byte[]> OnHostWrite { get; set; }

        /// <summary>
        /// Every byte the host has written to the device, in order.
        /// </summary>
        public byte[] Written
        {
            get { lock (this) return fromHost.ToArray(); }
        }

        /// <summary>
        /// Sends bytes to the host: they wait in the receive queue until the host reads them.
        /// </summary>
        public void Send(params byte[] data)
        {
            EventWaitHandle notify;
            lock (this)
            {
                foreach (byte b in data)
                    toHost.Enqueue(b);
                notify = receiveEvent;
            }
            if (notify != null)
                notify.Set();
        }

        /// <summary>
        /// Takes the device off the bus.
        /// </summary>
        public void Unplug()
        {
            FtdiBus.Remove(this);
            Attached = false;
        }

        internal int ReceiveCount
        {
            get { lock (this) return toHost.Count; }
        }

        internal bool TryOpen()
        {
            lock (this)
            {
                if (open)
                    return false;
                open = true;
                return true;
            }
        }

        internal void Release()
        {
            lock (this)
            {
                open = false;
                receiveEvent = null;
            }
        }

        internal void SetReceiveEvent(EventWaitHandle handle)
        {
            lock (this)
                receiveEvent = handle;
        }

        internal void PurgeReceive()
        {
            lock (this)
                toHost.Clear();
        }

        internal void HostWrote(byte[] data)
        {
            lock (this)
                fromHost.AddRange(data);
            Action<byte[]> handler = OnHostWrite;
            if (handler != null)
                handler(data);
        }

        internal int HostRead(byte[] buffer, int count)
        {
            lock (this)
            {
                int n = 0;
                while (n < count && toHost.Count > 0)
                    buffer[n++] = toHost.Dequeue();
                return n;
            }
        }
    }
}
