using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;

namespace PRIRORA.NetworkClientManagerLib
{
    /// <summary>
    /// A WCF client of one service endpoint. The client connects when it is made; ConnectedOk tells
    /// whether it did and is still connected, and HasFaultedOrClosed is raised when the connection
    /// faults or closes. Callers lock ClientLock around their calls on the client.
    /// </summary>
    public abstract class ManagedClient
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ManagedClient", SourceLevels.Warning);

        private readonly object m_clientLock = new object();
        private ICommunicationObject m_channel;
        private ChannelFactory m_factory;
        private bool m_connectedOk;

        protected ManagedClient(Uri address)
        {
            Address = address;
        }

        /// <summary>
        /// Raised once when the connection faults or closes.
        /// </summary>
        public event EventHandler HasFaultedOrClosed;

        public Uri Address { get; }

        public object ClientLock => m_clientLock;

        public bool ConnectedOk
        {
            get
            {
                var channel = m_channel;
                return m_connectedOk && channel != null && channel.State == CommunicationState.Opened;
            }
        }

        /// <summary>
        /// Closes the connection, waiting for calls in progress; a connection that cannot close
        /// cleanly is aborted.
        /// </summary>
        public virtual void Close()
        {
            var channel = m_channel;
            try
            {
                if (channel != null && channel.State == CommunicationState.Opened)
                {
                    channel.Close();
                }
                else
                {
                    channel?.Abort();
                }

                m_factory?.Close();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Close: closing the client of {0} failed, aborting: {1}", Address, e.Message);
                Abort();
            }
        }

        /// <summary>
        /// Drops the connection at once.
        /// </summary>
        public virtual void Abort()
        {
            m_channel?.Abort();
            m_factory?.Abort();
        }

        public void Show(string preamble)
        {
            Console.WriteLine("{0}Address {1}", preamble, Address);
            Console.WriteLine("{0}Connected {1}", preamble, ConnectedOk);
            Console.WriteLine("{0}Channel state {1}", preamble, m_channel?.State.ToString() ?? "none");
        }

        /// <summary>
        /// The binding for the address's scheme: the first given one of that scheme, or, when none
        /// are given, the default binding of the scheme.
        /// </summary>
        protected static Binding SelectBinding(Uri address, Binding[] bindings)
        {
            if (bindings == null || bindings.Length == 0)
            {
                if (address.Scheme == Uri.UriSchemeNetTcp)
                {
                    return DefaultBindings.MakeDefaultTcpBinding();
                }

                if (address.Scheme == Uri.UriSchemeNetPipe)
                {
                    return DefaultBindings.MakeDefaultNetPipeBinding();
                }
            }
            else
            {
                var binding = bindings.FirstOrDefault(b => b.Scheme == address.Scheme);
                if (binding != null)
                {
                    return binding;
                }
            }

            throw new ArgumentException($"No binding for the scheme of {address}", nameof(bindings));
        }

        /// <summary>
        /// Makes the channel with the factory and opens it; a channel that fails to be made or to
        /// open leaves the client not connected (and is returned all the same, or null when it could
        /// not be made).
        /// </summary>
        protected TChannel Connect<TChannel>(ChannelFactory factory, Func<TChannel> createChannel) where TChannel : class
        {
            m_factory = factory;
            TChannel client = null;
            try
            {
                client = createChannel();
                var channel = (ICommunicationObject)client;
                m_channel = channel;
                channel.Faulted += OnFaultedOrClosed;
                channel.Closed += OnFaultedOrClosed;
                channel.Open();
                m_connectedOk = true;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Connecting to {0} failed: {1}", Address, e.Message);
                if (m_channel != null)
                {
                    m_channel.Faulted -= OnFaultedOrClosed;
                    m_channel.Closed -= OnFaultedOrClosed;
                    m_channel.Abort();
                }

                factory.Abort();
            }

            return client;
        }

        private void OnFaultedOrClosed(object sender, EventArgs e)
        {
            var channel = (ICommunicationObject)sender;
            channel.Faulted -= OnFaultedOrClosed;
            channel.Closed -= OnFaultedOrClosed;
            m_connectedOk = false;

            s_trace.TraceEvent(TraceEventType.Information, 0, "The client of {0} is now {1}", Address, channel.State);
            OnDisconnected();
            HasFaultedOrClosed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called once when the connection has faulted or closed.
        /// </summary>
        protected virtual void OnDisconnected()
        {
        }
    }
}
