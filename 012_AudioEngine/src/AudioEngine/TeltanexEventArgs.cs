using static PRIRORA.AudioEngineLib.SUtils;
using PRIRORA.AudioEngineLib;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;

namespace AudioEngine
{
    /// <summary>
    ///     Route for a given input.
    /// </summary>
    sealed class TeltanexEventArgs : CoreOutput
    {
        // -- Private
        readonly PRIRORA.AudioEngineLib.DspConnections  _router;
        /// <summary>
        /// Serialises route changes with route sends so a message never carries a route that was
        /// half-updated.
        /// </summary>
        readonly object                             _lock = new object();
        /// <summary>
        /// Starts silent until a route is set.
        /// </summary>
        int                                         _inputRoute = FixedRoutes.SILENCE;
        // -- Ctors
        /// <summary>
        ///     Constructor.  Prepare the necessary state - not subscribed.
        /// </summary>
        /// <param name="router"></param>
        /// <param name="index">the index of this input</param>
        internal TeltanexEventArgs                   (PRIRORA.AudioEngineLib.DspConnections  router, int index) : base (index)
        {
            _router                                 = router;
            // Connects before any route is set, so the first resend on connection finds SILENCE
            // and sends nothing.
            Connect (index);
        }
        // -- API
        // -- Properties
        /// <summary>
        ///     Lockable
        /// </summary>
        public override int                     InputRoute
        {
            get
            {
                return _inputRoute;
            }

            protected set
            {
                // The field is updated and sent in one locked step, so two concurrent setters send
                // in the same order they store.
                lock (_lock)
                {
                    _inputRoute           = value;
                    DisconnectPage (_router);
                }
            }
        }

        /// <summary>
        ///     Kill all connections - this signal should no longer be used.
        /// </summary>
        /// <returns></returns>
        public override bool                    ResetInputRoute                    ()
        {
            // Goes through the setter so that the route change is also sent.
            InputRoute                          = FixedRoutes.SILENCE;
            return true;
        }
        /// <summary>
        ///     Send the current route to the given sink, if connected.
        /// </summary>
        /// <param name="sink"></param>
        void                                    DisconnectPage               (ISendsToConnections sink)
        {
            // Nothing is queued while disconnected; HandleConnectionConfigurationChanged resends
            // once connected.
            if (!IsConnected) return;

            TxMessage message                   = TxMessage.Allocate (102, 128);
            // The message carries slot index then route, in that order.
            message.AddInt                      (ConnectedSlotIndex);
            message.AddInt                      (_inputRoute);
            // The message is sent from inside the caller's lock, so a sink that blocks holds up
            // route changes.
            sink.SendMessage                    (message, false);
        }
        /// <summary>
        ///     Send the current route to the given sink under the lock.
        /// </summary>
        /// <param name="sink"></param>
        public void                             ViewServer                (PRIRORA.AudioEngineLib.ISendsToConnections   sink)
        {
            lock (_lock)
            {
                DisconnectPage (sink);
            }
        }
        /// <summary>
        ///     Resend the route when the connection configuration changes.
        /// </summary>
        protected override void                 HandleConnectionConfigurationChanged ()
        {
            // Base runs first so that IsConnected reflects the new configuration.
            base.HandleConnectionConfigurationChanged ();
            lock (_lock)
            {
                // SILENCE is skipped here, so a receiver left at silence after reconnecting is
                // assumed to need no message.
                if (IsConnected && _inputRoute != FixedRoutes.SILENCE)
                {
                    DisconnectPage (_router);
                }
            }
        }
    }
}
