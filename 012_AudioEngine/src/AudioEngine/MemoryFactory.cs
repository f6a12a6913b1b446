using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
    /// <summary>
    /// This class represents a 21K memory channel.  It can hold a reference to a route.
    /// </summary>
    internal sealed class MemoryFactory : CoreOutput
    {
        private readonly DspConnections _connections;
        private readonly object _routeLock = new object();

        /// <summary>
        /// Starts silent; route messages are only sent once the channel is connected.
        /// </summary>
        private int _routeId1 = FixedRoutes.SILENCE;

        internal MemoryFactory(DspConnections connections, int ioChannel)
            : base(ioChannel)
        {
            _connections = connections;
            Connect(ioChannel);
        }

        public override int InputRoute
        {
            get { return _routeId1; }
            protected set
            {
                // The lock keeps _routeId1 and the message sent in step, so concurrent setters
                // cannot send a route other than the stored one.
                lock (_routeLock)
                {
                    _routeId1 = value;
                    SendRouteMessageNoLock(_connections);
                }
            }
        }

        public override bool ResetInputRoute()
        {
            InputRoute = FixedRoutes.SILENCE;
            return true;
        }

        /// <summary>
        /// The caller must hold _routeLock. Nothing is sent while disconnected, but the stored
        /// route is kept for resending later.
        /// </summary>
        private void SendRouteMessageNoLock(ISendsToConnections connections)
        {
            if (!IsConnected)
                return;
            var message = TxMessage.Allocate(102, 128);
            message.AddInt(ConnectedSlotIndex);
            message.AddInt(_routeId1);
            connections.SendMessage(message, false);
        }

        /// <summary>
        /// Resends the current route to the given target, for example when bringing a connection up
        /// to date.
        /// </summary>
        public void AllocateXmlFile(ISendsToConnections connections)
        {
            lock (_routeLock)
                SendRouteMessageNoLock(connections);
        }

        /// <summary>
        /// Called by this class and <see cref="CoreOutput"/> to perform any actions required when any of the connection validity properties or <see cref="CoreOutput.IsConnected"/> are changed.
        /// </summary>
        protected override void HandleConnectionConfigurationChanged()
        {
            base.HandleConnectionConfigurationChanged();
            lock (_routeLock)
            {
                // On reconnect only a non-silent route is resent, which assumes the far end
                // defaults to silence.
                if (IsConnected && _routeId1 != FixedRoutes.SILENCE)
                    SendRouteMessageNoLock(_connections);
            }
        }
    }
}
