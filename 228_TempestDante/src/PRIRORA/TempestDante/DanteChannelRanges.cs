namespace PRIRORA.TempestDante
{
    /// <summary>
    /// The ranges of a Dante device's transmit and receive channels that a driver represents.
    /// </summary>
    public class DanteChannelRanges
    {
        /// <summary>
        /// Represents all transmit and all receive channels.
        /// </summary>
        public static readonly DanteChannelRanges All = new DanteChannelRanges(RangeSpecifier.All, RangeSpecifier.All);

        private readonly RangeSpecifier txChannels;
        private readonly RangeSpecifier rxChannels;

        /// <summary>
        /// Creates a new instance of the <see cref="DanteChannelRanges"/> class.
        /// </summary>
        /// <param name="txChannels">The range of transmit channels.</param>
        /// <param name="rxChannels">The range of receive channels.</param>
        public DanteChannelRanges(RangeSpecifier txChannels, RangeSpecifier rxChannels)
        {
            this.txChannels = txChannels;
            this.rxChannels = rxChannels;
        }

        /// <summary>
        /// The range of transmit channels.
        /// </summary>
        public RangeSpecifier TxChannels
        {
            get { return txChannels; }
        }

        /// <summary>
        /// The range of receive channels.
        /// </summary>
        public RangeSpecifier RxChannels
        {
            get { return rxChannels; }
        }
    }
}
