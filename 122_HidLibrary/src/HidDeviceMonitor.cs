using System;
using System.Threading;
using HidSharp;
using HidSharp.Reports;

namespace HidLibrary
{
    /// <summary>
    /// Reads the input reports of one open HID device on a thread of its own and hands each to
    /// the report callback, with the device's open, failure and close.
    /// </summary>
    public class HidDeviceMonitor
    {
        private readonly object m_lock = new object();
        private IHidReportCallback m_callback;
        private HidStream m_stream;
        private Thread m_readThread;

        public HidDevice HidDevice { get; private set; }

        public void SetReportCallback(IHidReportCallback callback)
        {
            m_callback = callback;
        }

        public string HidDeviceProduct()
        {
            return HidDevice?.Product ?? string.Empty;
        }

        /// <summary>
        /// Closes any device this monitor has open, then opens the given one and starts reading
        /// its reports. A device that cannot be opened is reported through OnError.
        /// </summary>
        public void Open(HidDevice device)
        {
            Close();

            HidStream stream;
            ReportDescriptor descriptor;
            if (!device.TryOpen(out stream, out descriptor))
            {
                m_callback?.OnError("Cannot open HID device " + device.DevicePath);
                return;
            }

            stream.ReadTimeout = Timeout.Infinite;
            lock (m_lock)
            {
                m_stream = stream;
                HidDevice = device;
                m_readThread = new Thread(() => ReadReports(stream, descriptor)) { IsBackground = true, Name = "HID report reader" };
                m_readThread.Start();
            }

            m_callback?.OnOpen();
        }

        /// <summary>
        /// Stops reading and closes the device; does nothing when none is open.
        /// </summary>
        public void Close()
        {
            HidStream stream;
            lock (m_lock)
            {
                stream = m_stream;
                m_stream = null;
                m_readThread = null;
            }

            if (stream == null)
                return;
            stream.Dispose();
            m_callback?.OnClose();
        }

        private void ReadReports(HidStream stream, ReportDescriptor descriptor)
        {
            while (true)
            {
                byte[] data;
                try
                {
                    data = stream.Read();
                }
                catch (Exception ex)
                {
                    // A read fails when Close disposes the stream; only a failure of a stream
                    // still open is an error.
                    lock (m_lock)
                    {
                        if (m_stream != stream)
                            return;
                    }

                    m_callback?.OnError(ex.Message);
                    return;
                }

                m_callback?.OnReport(new HidDeviceData(data, HidDeviceData.ReadStatus.Success, descriptor));
            }
        }
    }
}
