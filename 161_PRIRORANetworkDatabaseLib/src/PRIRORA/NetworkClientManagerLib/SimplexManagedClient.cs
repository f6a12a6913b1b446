using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.NetworkClientManagerLib
{
    /// <summary>
    /// A request/reply client of a service. With keepAlive, the client calls the service's
    /// KeepAlive at regular intervals, so that a service that has gone away is noticed (the
    /// connection is then aborted and HasFaultedOrClosed raised) before the next call.
    /// </summary>
    public class SimplexManagedClient<T> : ManagedClient where T : class, IKeepAlive
    {
        private const int KeepAliveIntervalMs = 5000;

        private readonly Timer m_keepAliveTimer;

        public SimplexManagedClient(Uri address, bool keepAlive, params Binding[] bindings)
            : base(address)
        {
            var factory = new ChannelFactory<T>(SelectBinding(address, bindings), new EndpointAddress(address));
            Client = Connect(factory, factory.CreateChannel);

            if (keepAlive && ConnectedOk)
            {
                m_keepAliveTimer = new Timer(SendKeepAlive, null, KeepAliveIntervalMs, Timeout.Infinite);
            }
        }

        public T Client { get; }

        protected override void OnDisconnected()
        {
            m_keepAliveTimer?.Dispose();
        }

        private void SendKeepAlive(object state)
        {
            try
            {
                lock (ClientLock)
                {
                    Client.KeepAlive($"Keep alive from {typeof(T)} client");
                }

                m_keepAliveTimer.Change(KeepAliveIntervalMs, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
                // The connection has gone and the timer with it.
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Keep alive to {0} failed: {1}", Address, e.Message);
                Abort();
            }
        }
    }
}
