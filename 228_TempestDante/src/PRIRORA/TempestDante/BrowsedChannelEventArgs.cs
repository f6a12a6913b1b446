using System;

namespace PRIRORA.TempestDante
{
    /// <summary>
    ///     Event arguments for channel label changes that have been browsed.
    /// </summary>
    public class BrowsedChannelEventArgs : EventArgs
    {
        /// <summary>
        ///     Initializes a new instance of this class.
        /// </summary>
        public BrowsedChannelEventArgs (SolteRen.Browsing.Channel channel)
        {
            // The channel is stored as passed; null is not rejected here, so handlers may receive
            // a null Channel.
            this.channel = channel;
        }

        /// <summary>
        ///     The browsed Channel associated with the deltas.
        /// </summary>
        public SolteRen.Browsing.Channel Channel
        {
            get { return channel; }
        }

        /// <summary>
        ///     The browsed Channel associated with the deltas.
        /// </summary>
        readonly SolteRen.Browsing.Channel channel;
    }
}
