// Stand-in for the UDP listener and sender of the maker's Rug.Osc build: built from callers' use;
// sends and receives OSC messages over UDP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.PriroraRugOsc.Core;

namespace PRIRORA.PriroraRugOsc.Comms
{
    public enum OscSocketState
    {
        NotConnected,
        Connected,
        Closing,
        Closed
    }

    /// <summary>
    /// Receives OSC messages on a local UDP port and calls the handlers attached to each address
    /// (exact match) on its own thread.
    /// </summary>
    public class OscListener : IDisposable
    {
        private readonly object m_lock = new object();
        private readonly Dictionary<string, List<OscMessageEvent>> m_handlers = new Dictionary<string, List<OscMessageEvent>>();
        private readonly IPEndPoint m_localEndPoint;
        private UdpClient m_client;
        private Thread m_thread;

        public OscListener(string name, IPAddress localAddress, int port)
        {
            Name = name;
            m_localEndPoint = new IPEndPoint(localAddress, port);
        }

        public string Name { get; }

        public OscSocketState State { get; private set; } = OscSocketState.NotConnected;

        public event EventHandler<UnknownAddressEventArgs> UnknownAddress;

        public void Attach(string address, OscMessageEvent handler)
        {
            lock (m_lock)
            {
                if (!m_handlers.TryGetValue(address, out var list))
                    m_handlers[address] = list = new List<OscMessageEvent>();
                list.Add(handler);
            }
        }

        public void Detach(string address, OscMessageEvent handler)
        {
            lock (m_lock)
            {
                if (m_handlers.TryGetValue(address, out var list))
                {
                    list.Remove(handler);
                    if (list.Count == 0)
                        m_handlers.Remove(address);
                }
            }
        }

        public void Connect()
        {
            var client = new UdpClient(AddressFamily.InterNetwork);
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(m_localEndPoint);
            m_client = client;
            State = OscSocketState.Connected;
            m_thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "OscListener " + Name };
            m_thread.Start();
        }

        public void Close()
        {
            if (State == OscSocketState.Closed)
                return;
            State = OscSocketState.Closing;
            m_client?.Close();
            State = OscSocketState.Closed;
        }

        public void Dispose()
        {
            Close();
        }

        private void ReceiveLoop()
        {
            var remote = new IPEndPoint(IPAddress.Any, 0);
            while (State == OscSocketState.Connected)
            {
                byte[] bytes;
                try
                {
                    bytes = m_client.Receive(ref remote);
                }
                catch (Exception)
                {
                    // The socket was closed, or the packet could not be read.
                    if (State != OscSocketState.Connected)
                        return;
                    continue;
                }

                OscMessage message;
                try
                {
                    message = OscMessage.Read(bytes, bytes.Length);
                }
                catch (FormatException)
                {
                    continue;
                }
                Dispatch(message);
            }
        }

        private void Dispatch(OscMessage message)
        {
            OscMessageEvent[] handlers;
            lock (m_lock)
            {
                handlers = m_handlers.TryGetValue(message.Address, out var list) ? list.ToArray() : new OscMessageEvent[0];
            }
            if (handlers.Length == 0)
            {
                UnknownAddress?.Invoke(this, new UnknownAddressEventArgs(message));
                return;
            }
            foreach (var handler in handlers)
            {
                // A handler that throws does not end the receive loop.
                try
                {
                    handler(message);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning(ex.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Sends OSC messages from a local UDP port (shared with other senders) to one remote end
    /// point.
    /// </summary>
    public class OscSender : IDisposable
    {
        private readonly IPEndPoint m_localEndPoint;
        private readonly IPEndPoint m_remoteEndPoint;
        private UdpClient m_client;

        public OscSender(IPAddress localAddress, int localPort, IPAddress remoteAddress, int remotePort)
        {
            m_localEndPoint = new IPEndPoint(localAddress, localPort);
            m_remoteEndPoint = new IPEndPoint(remoteAddress, remotePort);
        }

        public OscSocketState State { get; private set; } = OscSocketState.NotConnected;

        public void Connect()
        {
            var client = new UdpClient(AddressFamily.InterNetwork);
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(m_localEndPoint);
            m_client = client;
            State = OscSocketState.Connected;
        }

        public void Send(OscMessage message)
        {
            if (State != OscSocketState.Connected)
                throw new InvalidOperationException("The OSC sender is not connected.");
            var bytes = message.ToByteArray();
            m_client.Send(bytes, bytes.Length, m_remoteEndPoint);
        }

        public void Close()
        {
            if (State == OscSocketState.Closed)
                return;
            m_client?.Close();
            State = OscSocketState.Closed;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
