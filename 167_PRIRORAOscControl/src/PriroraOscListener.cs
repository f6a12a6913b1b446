using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Rug.Osc;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// A thin wrapper around OSC communication that simplifies and hides third
    /// party implementation details.
    /// </summary>
    
    internal class PriroraOscListener : IDisposable
    {
        static readonly SeverityTraceSource s_trace;
        static readonly object s_lock;
        static int s_instanceCounter;
        readonly OscAddressManager m_listener = new OscAddressManager();
        readonly PriroraOscReceiver m_receiver;
        readonly string m_deviceName;
        readonly int m_instanceNumber;
        Thread m_thread;

        public event EventHandler<UnknownAddressEventArgs> UnknownAddress;

        static PriroraOscListener()
        {
            s_trace = new SeverityTraceSource(nameof(PriroraOscListener), SourceLevels.Warning);
            s_lock = new object();
        }

        /// <summary>
        /// Primary constructor - all other constructors chain up into this one - which does nothing except
        /// set some instance variables.
        /// </summary>
        /// <param name="name">The (optional) name of the device.</param>
        PriroraOscListener(string name)
        {
            m_deviceName = name;
            // The lock keeps instance numbers unique when listeners are created on several threads
            // at once.
            lock (s_lock)
            {
                // Instance numbers start at 1 and only serve to tell listener threads apart in
                // their debug names.
                m_instanceNumber = ++s_instanceCounter;
            }
        }

        /// <summary>
        /// Create an OSC listener.
        /// </summary>
        /// <param name="name">The name of the device.</param>
        /// <param name="address">The host address.</param>
        /// <param name="multicast">The multicast address.</param>
        /// <param name="port">The UDP listening port.</param>
        /// <param name="messageBufferSize">
        ///   Specifies the size of the buffer used to store messages in inactive mode. If
        ///   this buffer is too small, information might be lost and not available in active mode.
        ///   Entries are automatically removed from this buffer if are older than message timeout.
        /// </param>        
        /// <param name="maxPacketSize">The larger this size, the faster the OSC implementation copes with high volumes of messages. 
        /// Must greater than or equal to 1024 and less than 9000.</param>
        public PriroraOscListener(string name, IPAddress address, IPAddress multicast, int port, int messageBufferSize, int maxPacketSize)
            : this(name)
        {
            m_receiver = new PriroraOscReceiver(address, multicast, port, messageBufferSize, maxPacketSize);
            m_listener.UnknownAddress += OnUnknownAddress;
        }

        /// <summary>
        /// Create an OSC listener.
        /// </summary>
        /// <param name="address">The host address.</param>
        /// <param name="port">The UDP listening port.</param>
        /// <param name="messageBufferSize">
        ///   Specifies the size of the buffer used to store messages in inactive mode. If
        ///   this buffer is too small, information might be lost and not available in active mode.
        ///   Entries are automatically removed from this buffer if are older than message timeout.
        /// </param>        
        /// <param name="maxPacketSize">The larger this size, the faster the OSC implementation copes with high volumes of messages. 
        /// Must greater than or equal to 1024 and less than 9000.</param>
        public PriroraOscListener(string name, IPAddress address, int port, int messageBufferSize, int maxPacketSize)
            : this(name)
        {
            m_receiver = new PriroraOscReceiver(address, port, messageBufferSize, maxPacketSize);
            m_listener.UnknownAddress += OnUnknownAddress;
        }


        /// <summary>
        /// Create an OSC listener.
        /// </summary>
        /// <param name="name">The name of the device.</param>
        /// <param name="address">The host address.</param>
        /// <param name="port">The UDP listening port.</param>
        public PriroraOscListener(string name, IPAddress address, int port)
            : this(name)
        {
            m_receiver = new PriroraOscReceiver(address, port);
            m_listener.UnknownAddress += OnUnknownAddress;
        }

        /// <summary>
        /// Create an OSC listener.
        /// </summary>
        /// <param name="name">The name of the device.</param>
        /// <param name="address">The host address.</param>
        /// <param name="multicast">The multicast address.</param>
        /// <param name="port">The UDP listening port.</param>
        public PriroraOscListener(string name, IPAddress address, IPAddress multicast, int port)
            : this(name)
        {
            m_receiver = new PriroraOscReceiver(address, multicast, port);
            m_listener.UnknownAddress += OnUnknownAddress;
        }

        /// <summary>
        /// Create an OSC listener.
        /// </summary>
        /// <param name="name">The name of the device.</param>
        /// <param name="port">The UDP listening port.</param>
        /// <param name="messageBufferSize">
        ///   Specifies the size of the buffer used to store messages in inactive mode. If
        ///   this buffer is too small, information might be lost and not available in active mode.
        ///   Entries are automatically removed from this buffer if are older than message timeout.
        /// </param>        
        /// <param name="maxPacketSize">The larger this size, the faster the OSC implementation copes with high volumes of messages. 
        /// Must greater than or equal to 1024 and less than 9000.</param>
        public PriroraOscListener(string name, int port, int messageBufferSize, int maxPacketSize)
            : this(name)
        {
            m_receiver = new PriroraOscReceiver(port, messageBufferSize, maxPacketSize);
            m_listener.UnknownAddress += OnUnknownAddress;
        }

        /// <summary>
        /// Create an OSC listener.
        /// </summary>
        /// <param name="name">The name of the device.</param>
        /// <param name="port">The UDP listening port.</param>
        public PriroraOscListener(string name, int port)
            : this(name)
        {
            m_receiver = new PriroraOscReceiver(port);
            m_listener.UnknownAddress += OnUnknownAddress;
        }

        /// <summary>
        /// Connect OSC.
        /// </summary>
        public void Connect()
        {
            // The receiver is connected before the thread starts, so the loop sees a non-closed
            // state and does not exit straight away.
            m_receiver.Connect();

            // Each call to Connect starts a new listening thread and replaces the stored reference
            // to any earlier one.
            m_thread = new Thread(ListenLoop);
            m_thread.Start();
        }

        /// <summary>
        /// Disconnect OSC.
        /// </summary>
        public void Close()
        {
            // Closing the receiver ends the listen loop: a blocked Receive returns an empty packet
            // once the socket is no longer connected.
            m_receiver.Close();
        }

        /// <summary>
        /// Call when done.
        /// </summary>
        public void Dispose()
        {
            // Dispose does not call Close or wait for the listening thread.
            m_receiver.Dispose();
            m_listener.Dispose();
        }

        /// <summary>
        /// Attach an osc address with a given delegate to be called.
        /// </summary>
        /// <param name="address">The address to attach.</param>
        /// <param name="event">The delegate to be called when a message arrives at the given address.</param>
        public void Attach(string address, OscMessageEvent @event)
        {
            m_listener.Attach(address, @event);
        }

        /// <summary>
        /// Detatch an osc address from a given delegate.
        /// </summary>
        /// <param name="address">The address to attach.</param>
        /// <param name="event">The delegate to be called when a message arrives at the given address.</param>
        public void Detach(string address, OscMessageEvent @event)
        {            
            m_listener.Detach(address, @event);
        }

        void OnUnknownAddress(object sender, UnknownAddressEventArgs e)
        {
            UnknownAddress?.Invoke(this, e);
        }

        /// <summary>
        /// Runs on its own thread until the receiver is closed, passing each received packet to the
        /// address manager.
        /// </summary>
        void ListenLoop()
        {
            try
            {                
                ThreadManager.AddAndSetDebugName($"{nameof(PriroraOscListener)} {m_instanceNumber} ({m_deviceName ?? "un-named device"}) {nameof(ListenLoop)}");

                // While the receiver is neither connected nor closed, this loop spins without
                // waiting.
                while (m_receiver.State != OscSocketState.Closed)
                {
                    if (m_receiver.State == OscSocketState.Connected)
                    {
                        OscPacket packet = m_receiver.Receive();

                        // An empty packet is only treated as shutdown when the socket has also
                        // left the connected state; an empty packet on a live socket still goes on
                        // to dispatch.
                        if (packet.SizeInBytes == 0 && m_receiver.State != OscSocketState.Connected)
                            // Receive returns an empty packet when call Close() method
                            break;

                        // Handlers are only invoked for packets the address manager accepts; all
                        // other outcomes are traced at Information level, which the Warning source
                        // level filters out by default.
                        try
                        {
                            var ret = m_listener.ShouldInvoke(packet);

                            switch (ret)
                            {
                                case OscPacketInvokeAction.Invoke:
                                    m_listener.Invoke(packet);
                                    break;
                                case OscPacketInvokeAction.DontInvoke:
                                case OscPacketInvokeAction.HasError:
                                case OscPacketInvokeAction.Pospone:
                                    s_trace.TraceEvent(TraceEventType.Information, 0, "Packet received from {0}, but not notifying listeners due to: '{1}'", m_deviceName, ret);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            s_trace.TraceEvent(TraceEventType.Warning, 0, ex.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, e.ToString());
            }
            finally
            {
                // The debug name is cleared on every exit path, including after an exception.
                ThreadManager.ClearDebugName();
            }
        }
    }
}
