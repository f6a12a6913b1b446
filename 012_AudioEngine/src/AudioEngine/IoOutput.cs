/*
 * Holds the route that feeds one IO output and keeps the DSP in step with it. Each assignment to
 * InputRoute stores the value and sends a command-102 message with the connected slot index and
 * the route. Both steps run under routeLock, so sends follow assignments in order. Nothing is sent
 * while the output is unconnected. ResendMessages, and a change to a connection's configuration,
 * send the stored route again; the latter does so only when the route differs from SILENCE.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
    internal sealed class IoOutput : CoreOutput
    {
        private const    int                     kSetInputRouteCommand = 102;
        private const    int                     kMessageSize          = 128;

        private readonly DspConnections          connections;
        private readonly object                  routeLock = new object();
        /// <summary>
        /// Starts at SILENCE, which the configuration-change handler treats as a route that has
        /// never been set.
        /// </summary>
        private          int                     inputRoute = FixedRoutes.SILENCE;

        internal IoOutput(DspConnections connections, int index)
            : base(index)
        {
            this.connections = connections;

            // Connects using the output's own index as the slot.
            Connect(index);
        }

        public override int InputRoute
        {
            get
            {
                return inputRoute;
            }

            [SuppressMessage("Microsoft.Naming",
                             "CA1720",
                             Justification = "Want this setter to be settable within the class by direct access to its variable.")]
            protected set
            {
                lock (routeLock)
                {
                    inputRoute = value;

                    // Sending inside the lock ensures the message carries the value just stored,
                    // not one written concurrently by another setter.
                    SendInputRoute(connections);
                }
            }
        }

        public override Boolean ResetInputRoute()
        {
            InputRoute = FixedRoutes.SILENCE;

            // Always reports success; nothing checks the outcome of the send inside the setter.
            return true;
        }

        private void SendInputRoute(ISendsToConnections connectionsToSend)
        {
            if (!IsConnected)
            {
                return;
            }

            TxMessage message = TxMessage.Allocate(kSetInputRouteCommand, kMessageSize);
            message.AddInt(ConnectedSlotIndex);
            message.AddInt(inputRoute);
            connectionsToSend.SendMessage(message, false);
        }

        public void ResendMessages(ISendsToConnections connectionsForResend)
        {
            // Uses the given connections instead of the stored ones, so a caller can target one
            // specific connection.
            lock (routeLock)
            {
                SendInputRoute(connectionsForResend);
            }
        }

        protected override void HandleConnectionConfigurationChanged()
        {
            base.HandleConnectionConfigurationChanged();

            // Whenever a connection's configuration changes, resend our values, so the hardware config is left in the correct state.
            // No need to resend our values if we haven't actually been told to change the routing yet (the hardware will have this value by default at startup).
            lock (routeLock)
            {
                if (IsConnected && inputRoute != FixedRoutes.SILENCE)
                {
                    SendInputRoute(connections);
                }
            }
        }
    }
}
