using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.NetworkSerialStreaming
{
    /// <summary>
    /// A serial byte stream carried on a TCP connection: a named connection that listens on an
    /// adapter's address and a port, takes one peer at a time, buffers the bytes it receives, has
    /// the packet checker find each packet's start and length, hands whole packets to the packet
    /// handler, and transmits packets to the peer. The address and port come from the settings
    /// file (SettingsFileName, a "name = address[:port]" line); with no line for the name, the
    /// adapter's address and the given port are used.
    /// </summary>
    public class NetworkSerialStream
    {
        public const string SettingsFileName = "NetworkSerialStreams.cfg";

        private readonly string name;
        private readonly NetAdapterId adapter;
        private readonly int port;
        private readonly IChecksNetworkStreamPacket packetChecker;
        private readonly IHandlesNetworkStreamPacket packetHandler;
        private readonly byte[] rxBuffer;
        private readonly object connectionLock = new object();
        private readonly SeverityTraceSource trace;

        private TcpListener listener;
        private Socket peer;
        private bool enabled;

        public NetworkSerialStream(string name, NetAdapterId adapter, int port, IChecksNetworkStreamPacket packetChecker, IHandlesNetworkStreamPacket packetHandler, int maxMessageLength)
        {
            this.name = name;
            this.adapter = adapter;
            this.port = port;
            this.packetChecker = packetChecker;
            this.packetHandler = packetHandler;
            rxBuffer = new byte[maxMessageLength];
            trace = new SeverityTraceSource("NetworkSerialStream." + name, SourceLevels.Warning);
        }

        /// <summary>
        /// The settings file in the config folder (SystemFilePaths.ConfigFileDir), else the copy that ships
        /// beside this assembly.
        /// </summary>
        public static string SettingsFilePath
        {
            get
            {
                if (SystemFilePaths.ProductFileStructureKnown)
                {
                    string configured = Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName);
                    if (File.Exists(configured))
                    {
                        return configured;
                    }
                }
                return Path.Combine(Path.GetDirectoryName(typeof(NetworkSerialStream).Assembly.Location), SettingsFileName);
            }
        }

        /// <summary>
        /// Opens the connection: from now on the stream listens for its peer, and after a restart listens again.
        /// </summary>
        public void EnableConnection()
        {
            lock (connectionLock)
            {
                if (enabled)
                {
                    return;
                }
                enabled = true;
            }
            Open();
        }

        /// <summary>
        /// Drops the peer and the listener, then listens again (once the connection is enabled).
        /// </summary>
        public void RestartNetworkConnection()
        {
            Close();
            if (enabled)
            {
                Open();
            }
        }

        /// <summary>
        /// Sends the first length bytes of packet to the peer; with no peer connected the packet is dropped.
        /// </summary>
        public void TransmitPacket(byte[] packet, int length)
        {
            Socket current = peer;
            if (current == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "{0}: no connection, packet of {1} bytes not sent", name, length);
                return;
            }
            try
            {
                current.Send(packet, 0, length, SocketFlags.None);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0}: send failed: {1}", name, ex.Message);
            }
        }

        private void Open()
        {
            IPEndPoint endPoint = GetEndPoint();
            if (endPoint == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0}: no address for adapter {1} and no line in {2}", name, adapter, SettingsFileName);
                return;
            }
            TcpListener newListener = new TcpListener(endPoint);
            try
            {
                newListener.Start(1);
            }
            catch (SocketException ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0}: cannot listen on {1}: {2}", name, endPoint, ex.Message);
                return;
            }
            lock (connectionLock)
            {
                listener = newListener;
            }
            new Thread(() => ReceiveLoop(newListener)) { IsBackground = true, Name = name + " Network Serial Stream" }.Start();
        }

        private void Close()
        {
            lock (connectionLock)
            {
                if (listener != null)
                {
                    listener.Stop();
                    listener = null;
                }
                if (peer != null)
                {
                    peer.Close();
                    peer = null;
                }
            }
        }

        private IPEndPoint GetEndPoint()
        {
            string settingsFile = SettingsFilePath;
            if (File.Exists(settingsFile))
            {
                foreach (string line in File.ReadAllLines(settingsFile))
                {
                    string[] setting = line.Split('#')[0].Split('=');
                    if (setting.Length == 2 && setting[0].Trim() == name && setting[1].Trim().Length > 0)
                    {
                        string[] addressAndPort = setting[1].Trim().Split(':');
                        return new IPEndPoint(IPAddress.Parse(addressAndPort[0]), addressAndPort.Length > 1 ? int.Parse(addressAndPort[1]) : port);
                    }
                }
            }
            AdapterConfig adapterConfig = NetworkAdapters.Instance.GetAdapterConfig(adapter);
            IPAddress address;
            if (adapterConfig != null && IPAddress.TryParse(adapterConfig.CurrentIpSettings.IpAddr, out address))
            {
                return new IPEndPoint(address, port);
            }
            return null;
        }

        /// <summary>
        /// Accepts one peer at a time and frames what it sends, until the listener is stopped.
        /// </summary>
        private void ReceiveLoop(TcpListener ownListener)
        {
            while (true)
            {
                Socket accepted;
                try
                {
                    accepted = ownListener.AcceptSocket();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                lock (connectionLock)
                {
                    if (listener != ownListener)
                    {
                        accepted.Close();
                        return;
                    }
                    peer = accepted;
                }
                Receive(accepted);
                lock (connectionLock)
                {
                    if (peer == accepted)
                    {
                        peer = null;
                    }
                }
                accepted.Close();
            }
        }

        private void Receive(Socket source)
        {
            int numBytes = 0;
            while (true)
            {
                int received;
                try
                {
                    received = source.Receive(rxBuffer, numBytes, rxBuffer.Length - numBytes, SocketFlags.None);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    return;
                }
                if (received == 0)
                {
                    return;
                }
                numBytes += received;
                numBytes = FramePackets(numBytes);
            }
        }

        /// <summary>
        /// Hands every whole packet at the start of the buffer to the handler and keeps the rest;
        /// a byte that cannot start a packet is dropped. Returns the bytes kept.
        /// </summary>
        private int FramePackets(int numBytes)
        {
            while (numBytes > 0)
            {
                int numBytesNeeded;
                int messageLength;
                if (!packetChecker.CheckPacket(numBytes, index => rxBuffer[index], out numBytesNeeded, out messageLength))
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "{0}: dropped byte 0x{1:X2}", name, rxBuffer[0]);
                    messageLength = 1;
                }
                else if (messageLength > 0)
                {
                    packetHandler.ProcessPacket(messageLength, index => rxBuffer[index]);
                }
                else
                {
                    break;
                }
                numBytes -= messageLength;
                Buffer.BlockCopy(rxBuffer, messageLength, rxBuffer, 0, numBytes);
            }
            return numBytes;
        }
    }
}
