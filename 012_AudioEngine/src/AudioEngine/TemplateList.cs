/*
 * An output that keeps its input route and sends it as message 102, made of the slot index and
 * then the route, to a connections object. Every route change, reset and configuration change goes
 * through ConnectNode under one lock, so the sent route always matches the one stored.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
    sealed class TemplateList : CoreOutput
    {
        readonly DspConnections connections;
        readonly object syncLock = new object();
        /// <summary>
        /// Until a route is set, the output starts on silence.
        /// </summary>
        int inputRoute = FixedRoutes.SILENCE;

        internal TemplateList(DspConnections activeSession, int parentLock) : base(parentLock)
        {
            connections = activeSession;
            Connect(parentLock);
        }

        public override int InputRoute
        {
            get { return inputRoute; }
            protected set
            {
                lock (syncLock)
                {
                    inputRoute = value;
                    // The send happens inside the lock, so when two threads set the route at once,
                    // the messages go out in the order the values were stored.
                    ConnectNode(connections);
                }
            }
        }

        public override bool ResetInputRoute()
        {
            InputRoute = FixedRoutes.SILENCE;
            // This always reports success, whatever the route was before.
            return true;  //We picked something to say we could successfully reset.
        }

        private void ConnectNode(ISendsToConnections sender)
        {
            // While the output is not connected nothing is sent, and the route is only kept
            // locally.
            if (!IsConnected)
            {
                return;
            }

            var msg = TxMessage.Allocate(102, 0x80);
            msg.AddInt(ConnectedSlotIndex); //Slot
            msg.AddInt(inputRoute); //InputRoute
            sender.SendMessage(msg, false);
        }

        /// <summary>
        /// This sends the current route to any sender passed in, not just the stored connections,
        /// and takes the same lock so the route can't change halfway through.
        /// </summary>
        public void ChangeCommand(ISendsToConnections activeSession)
        {
            lock (syncLock)
            {
                ConnectNode(activeSession);
            }
        }

        protected override void HandleConnectionConfigurationChanged()
        {
            base.HandleConnectionConfigurationChanged();

            lock (syncLock)
            {
                // After a configuration change the route is sent again only when it is not
                // silence.
                if (IsConnected && inputRoute != FixedRoutes.SILENCE)
                {
                    ConnectNode(connections);
                }
            }
        }
    }
}
