/*
 * Output bound to one slot index that remembers which route feeds it and pushes that route to the
 * DSP connections whenever it changes. Changing the route, reconnecting and JoinVector all build
 * the same message under one lock, so the stored route and the one sent cannot interleave. A new
 * instance starts on silence and connects to its slot in the constructor.
 */
using PRIRORA.DspIO;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal sealed class LineConverter : CoreOutput
    {
        #region Attributes (3) 

        private readonly    DspConnections          connections;
        private readonly    object                  syncRoot           =   new object();
        /// <summary>
        /// Starts at silence, which HandleConnectionConfigurationChanged treats as nothing to
        /// resend.
        /// </summary>
        private             int                     inputRoute           =   FixedRoutes.SILENCE;

        #endregion Attributes 

        #region Constructors (1) 

        internal LineConverter(DspConnections connections, int slotIndex)
            : base(slotIndex) 
        {
            this.connections                =   connections;
            base.Connect(slotIndex);
        }

        #endregion Constructors 

        #region Properties (1) 

        public override int InputRoute
        {
            get { return inputRoute; }
            protected set
            {
                // Storing and sending inside one lock keeps concurrent changes from sending a
                // route other than the one left stored.
                lock (syncRoot)
                {
                    inputRoute       =   value;
                    ListProcess(connections);
                }
            }
        }

        #endregion Properties 

        #region Methods (4) 

        public override bool ResetInputRoute()
        {
            // Goes through the setter, so the silence route is also sent when connected; this
            // always reports true.
            InputRoute              =   FixedRoutes.SILENCE;
            return true;
        }

        private void ListProcess(ISendsToConnections target)
        {
            // While unconnected nothing is sent; the stored route is sent later when the
            // connection configuration changes.
            if (base.IsConnected == false) { return; }

            TxMessage message       =   TxMessage.Allocate(102, 128);
                // The payload is two ints in this order: the connected slot index, then the route.
                message.AddInt(base.ConnectedSlotIndex);
                message.AddInt(inputRoute);

            target.SendMessage(message, false);
        }

        /// <summary>
        /// Sends the current route to a caller-chosen target instead of the stored connections,
        /// under the same lock as route changes.
        /// </summary>
        public void JoinVector(ISendsToConnections target)
        {
            lock (syncRoot)
            {
                ListProcess(target);
            }
        }

        protected override void HandleConnectionConfigurationChanged()  
        {
            base.HandleConnectionConfigurationChanged();

            lock (syncRoot)
            {
                // A silence route is not resent on reconnect; only a real route is pushed again.
                if ((base.IsConnected == true) && (inputRoute != FixedRoutes.SILENCE))
                {
                    ListProcess(connections);
                }
            }
        }

        #endregion Methods 
    }
}
