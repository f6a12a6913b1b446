using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
    /// <summary>
    /// Class representing a source's output connection (e.g. IO output or DSP input)
    ///
    /// NOTE: All access to this object's data must be done using a lock.
    /// </summary>
    internal sealed class ActivatorService : CoreOutput
    {
        private readonly object _objLock = new object();
        private readonly DspConnections _connections;
        /// <summary>
        /// Routing starts at silence. All writes, and every send that reads the value, are made
        /// under _objLock.
        /// </summary>
        private int _customRouting = FixedRoutes.SILENCE;           // current routing of the device

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceConnList">connections object this output belongs to</param>
        /// <param name="documentSlotNum">slot number</param>
        internal ActivatorService(DspConnections deviceConnList, int documentSlotNum) : base(documentSlotNum)
        {
            _connections = deviceConnList;
            Connect(documentSlotNum);
        }

        //------------------------ ISOURCE INTERFACE ---------------------

        /// <summary>
        /// Get the current connection (as an input on IRoutableDevice).
        /// This method should be thread safe, i.e. all data accesses inside lock.
        /// </summary>
        public override int InputRoute
        {
            // This read is not locked; it returns the last value written.
            get { return _customRouting; }
            protected set
            {
                lock(_objLock)
                {
                    _customRouting = value;
                    // The route command is sent inside the lock, so a later route change cannot
                    // reach the device before an earlier one.
                    NavigateLine(_connections); // send new ROUTE command to device
                }
            }
        }

        /// <summary>
        /// Reset the connection to the silence signal (as an input on IRoutableDevice).
        /// </summary>
        /// <returns>Always returns true</returns>
        public override bool ResetInputRoute()
        {
            // Assigning through the setter sends the ROUTE command even when the value was already
            // silence.
            InputRoute = FixedRoutes.SILENCE; // this causes the connection to be remade
            return true;
        }

        //------------------------ ISOURCECONTROL INTERFACE ---------------------

        /// <summary>
        /// Resend the "current" connection (as an input on IRoutableDevice).
        /// Needed when a device disconnects and reconnects for some reason.
        /// </summary>
        /// <param name="sendTo">Destination to send to, typically the IO BusClient.</param>
        public void CheckSelection(ISendsToConnections sendTo)
        {
            lock(_objLock)
            {
                NavigateLine(sendTo);
            }
        }

        //--------------------- PROTECTED METHODS ---------------------
        /// <summary>
        /// Indicate that previous connection configuration has changed. This method
        /// allows us to perform book-keeping when the configuration of our 'stream' has
        /// changed. Simply act on the new connection info held in class fields.
        /// </summary>
        protected override void HandleConnectionConfigurationChanged()
        {
            // The base class updates its connection state first, so IsConnected and
            // ConnectedSlotIndex are current before the resend below.
            base.HandleConnectionConfigurationChanged();
            lock(_objLock)
            {
                // Silence is not resent here, so after a reconnect a silent output relies on the
                // device's own default.
                if(IsConnected && (_customRouting != FixedRoutes.SILENCE))
                {
                    NavigateLine(_connections); // send new ROUTE command to device
                }
            }
        }
        //--------------------- PRIVATE METHODS ---------------------
        /// <summary>
        /// Send command which connects a source to an IO output.
        /// </summary>
        private void NavigateLine(ISendsToConnections sendTo)
        {
            // While disconnected nothing is sent, and the stored routing is resent later by
            // HandleConnectionConfigurationChanged or CheckSelection.
            if(!IsConnected)
            {
                return; // not connected - ignore
            }

            // Message 102 carries the destination slot followed by the source route, two ints well
            // within 128 bytes.
            TxMessage msg = TxMessage.Allocate(102, 128); // route change message
            msg.AddInt(ConnectedSlotIndex); // destSlot
            msg.AddInt(_customRouting); // ROUTE command id
            sendTo.SendMessage(msg, false);
        }
    }
}
