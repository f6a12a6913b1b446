namespace PRIRORA.TempestDante.IODevice.Routing
{
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.RoutingEngine;
    using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    ///     A Dante-addressable audio destination.
    /// </summary>
    public sealed class DanteDeviceAudioDest : IDanteAudioDest
    {
        private readonly RxChannel rxChannel;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DanteDeviceAudioDest" /> class.
        /// </summary>
        /// <param name="rxChannel">The Dante receive channel associated with the destination.</param>
        public DanteDeviceAudioDest(RxChannel rxChannel)
        {
            this.rxChannel = rxChannel;
        }

        #region Public Properties

        /// <summary>
        ///     Gets the Dante receive channel for the destination.
        /// </summary>
        public RxChannel RxChannel
        {
            get
            {
                return this.rxChannel;
            }
        }

        public int Index
        {
            get
            {
                // Throws if the destination was built with a null receive channel.
                return this.RxChannel.Index;
            }
        }

        public string RouteName
        {
            get
            {
                return "Input";
            }
        }

        public RoutingAssignerArgs.RoutingPoint RoutingPoint
        {
            get
            {
                return RoutingAssignerArgs.RoutingPoint.ConsoleInput;
            }
        }

        #endregion
    }
}
