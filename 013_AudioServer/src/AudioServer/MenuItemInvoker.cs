using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using System;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// Talkback input destination with a single leg. Each route is passed straight to the monitor
    /// controller, and nothing is stored.
    /// </summary>
    class MenuItemInvoker : PRIRORA.DspIO.IDspDest
    {
        public const int propStoreCollection = 1;
        public const int nextWindow = 1;
        private readonly GroupResolver rootLock;

        public MenuItemInvoker(GroupResolver monitorController)
        {
            rootLock = monitorController;
        }

        #region IRoutable Members
        /// <summary>
        /// event raised when number of legs of this destination changes.
        /// </summary>
        public event EventHandler<PRIRORA.RoutingEngine.IO.LegsConfigChangeEventArgs> NumLegsChanged
        {
            // The leg count is fixed at 1, so subscriptions are dropped and the event is never
            // raised.
            add { }
            remove { }
        }
        #endregion

        #region DSP Destination

        /// <summary>
        /// Disconnects any slot from this destination.
        /// </summary>
        /// <returns>True if the source slot was cleared false if not cleared.</returns>
        bool PRIRORA.DspIO.IDspDest.ClearInputRoute(int leg)
        {
            // Clearing routes silence through the controller like any other slot.
            return (this as PRIRORA.DspIO.IDspDest).MakeInputRoute(PRIRORA.AudioEngineLib.FixedRoutes.SILENCE, leg);
        }
        #endregion

        #region IRoutable Members
        /// <summary>
        /// Number of legs supported on this routable
        /// </summary>
        /// <returns></returns>
        public int NumLegs()
        {
            return 1;
        }

        #endregion

        #region ILabelsFormat Members

        public ILabelsFormat FormatLabeller
        {
            get
            {
                return null; // want to use the Generic Route name
            }
        }
        #endregion

        #region IIndexed<int> Members

        /// <summary>
        /// Gets or sets the index of this destination
        /// </summary>
        public int Index { get; internal set; } = 0;
        #endregion

        /// <summary>
        /// Name of the destination as used in patching
        /// </summary>
        public string RouteName => "TB Input";

        public PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint RoutingPoint => PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.Talkback;

        public virtual bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            // The leg is ignored, and success is whatever the controller reports.
            return rootLock.DisconnectStore(inputSlot);
        }
    }
}
