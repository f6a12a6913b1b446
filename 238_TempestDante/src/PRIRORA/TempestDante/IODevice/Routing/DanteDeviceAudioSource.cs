namespace PRIRORA.TempestDante.IODevice.Routing
{
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.RoutingEngine;
    using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    ///     A Dante-addressable audio source.
    /// </summary>
    public sealed class DanteDeviceAudioSource : IDanteAudioSource
    {
        private readonly TxChannel txChannel;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DanteDeviceAudioSource" /> class.
        /// </summary>
        /// <param name="txChannel">The Dante transmit channel associated with the source.</param>
        public DanteDeviceAudioSource(TxChannel txChannel)
        {
            this.txChannel = txChannel;
        }

        #region Public Properties

        /// <summary>
        ///     Gets the Dante transmit channel for the source.
        /// </summary>
        public TxChannel TxChannel
        {
            get
            {
                return this.txChannel;
            }
        }

        public int Index
        {
            get
            {
                // Throws if the source was built with a null transmit channel.
                return this.TxChannel.Index;
            }
        }

        public string RouteName
        {
            get
            {
                return "Output";
            }
        }

        public RoutingAssignerArgs.RoutingPoint RoutingPoint
        {
            get
            {
                return RoutingAssignerArgs.RoutingPoint.ConsoleOutput;
            }
        }

        #endregion
    }
}
