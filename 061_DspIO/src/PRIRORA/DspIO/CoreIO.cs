/*
 * Tracks whether a DSP input or output identifier is connected to a slot, keeping a fixed id and
 * an optional slot index. Connect and Disconnect change the index only when the state really
 * differs, return whether it changed, and then call an overridable hook that derived classes use
 * to react.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using Signals = PRIRORA.SolraLor.Signals;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Defines an abstract identifier for DSP Output or Input addresses.
    /// </summary>
    public abstract class CoreIO
    {
        public const int DisconnectedIndex = -1;

        private readonly int mUId;
        private int? mConnnectedSlotIndex ;

        protected internal CoreIO(int uId)
        {
            mUId = uId;
        }

        public int UId => mUId;

        public bool IsConnected => mConnnectedSlotIndex.HasValue;

        /// <summary>
        /// Gives -1 while disconnected; since Connect(-1) is accepted too, check IsConnected to
        /// tell the two apart.
        /// </summary>
        public int ConnectedSlotIndex => mConnnectedSlotIndex ?? DisconnectedIndex;

        public bool Connect(int connectedSlotIndex)
        {
            // Reconnecting to the current slot returns false and skips the hook; any other slot,
            // even from disconnected, is stored.
            if (mConnnectedSlotIndex.HasValue && mConnnectedSlotIndex.Value == connectedSlotIndex)
                return false;

            mConnnectedSlotIndex = connectedSlotIndex;

            HandleConnectionConfigurationChanged();
            return true;
        }

        public bool Disconnect()
        {
            if (!mConnnectedSlotIndex.HasValue)
                return false;

            mConnnectedSlotIndex = null;
            HandleConnectionConfigurationChanged();
            return true;
        }

        protected virtual void HandleConnectionConfigurationChanged()
        {
        }
    }
}
