/*
 * Represents an output tied to an I/O slot whose input route is sent to the DSP connections as a
 * message holding the connected slot index and the route. Setting the route, a change in
 * connection configuration and a call to DetachPackage all send this message. All three send under
 * one lock, so the stored route and the sent route stay paired. Nothing is sent while the output
 * is not connected.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
    internal sealed class BuilderAttribute : CoreOutput
    {
        private readonly DspConnections messageHandler;
        private readonly object lockObject = new object();
        /// <summary>
        /// Starts as silence, so a configuration change sends nothing until a route other than
        /// silence is set.
        /// </summary>
        private int inputAddress = FixedRoutes.SILENCE;

        #region Initialisation

        /// <summary>
        /// Creates an output connected to the given I/O slot
        /// </summary>
        /// <param name="connections">the DSP connections</param>
        /// <param name="slotIndex">the ioslot index</param>
        internal BuilderAttribute(DspConnections connections, int slotIndex)
            : base(slotIndex)
        {
            messageHandler = connections;
            Connect(slotIndex);
        }

        #endregion

        #region Public Methods

        public override int InputRoute
        {
            get
            {
                return inputAddress;
            }
            protected set
            {
                // The lock stops a concurrent DetachPackage or configuration change from sending
                // while the route is being changed.
                lock (lockObject)
                {
                    inputAddress = value;

                    SaveReference(messageHandler);
                }
            }
        }

        public override bool ResetInputRoute()
        {
            // Goes through the setter, so when connected the switch to silence is also sent to the
            // DSP.
            InputRoute = FixedRoutes.SILENCE;
            return true;
        }

        private void SaveReference(ISendsToConnections connections)
        {
            // When not connected the route is only stored; HandleConnectionConfigurationChanged
            // sends it once a connection exists.
            if (!IsConnected)
                return;

            TxMessage msg = TxMessage.Allocate(102, 128);

            msg.AddInt(ConnectedSlotIndex);
            msg.AddInt(inputAddress);

            connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends the current route through the connections passed in rather than those given at
        /// construction.
        /// </summary>
        public void DetachPackage(ISendsToConnections connections)
        {
            lock (lockObject)
            {
                SaveReference(connections);
            }
        }

        protected override void HandleConnectionConfigurationChanged()
        {
            base.HandleConnectionConfigurationChanged();

            lock (lockObject)
            {
                // Silence is skipped here, so a connection change with no route set sends nothing.
                if (IsConnected && inputAddress != FixedRoutes.SILENCE)
                {
                    SaveReference(messageHandler);
                }
            }
        }
        #endregion
    }
}
