namespace RouterCard
{
    /// <summary>
    /// Router parameters
    /// </summary>
    internal enum RouterParameters
    {
        /// <summary>
        /// Gpio state
        /// </summary>
        GpioState = 0,

        /// <summary>
        /// Gpio source
        /// </summary>
        GpioSource = 1,

        /// <summary>
        /// Destinations of a gpi
        /// </summary>
        GpiDestinations = 2,

        /// <summary>
        /// Is gpi locked by remote router
        /// </summary>
        GpiLocked = 3,

        /// <summary>
        /// All detination by losc
        /// </summary>
        AllDestinations = 4,

        /// <summary>
        /// Optimum connection for all destinations
        /// </summary>
        OptimumConnection = 5,

        /// <summary>
        /// Presence of a loss destinations
        /// </summary>
        LossDestinations = 6,

        /// <summary>
        /// Input gpio number for an output connection
        /// </summary>
        InputGpioNumber = 7,

        /// <summary>
        /// Locks count for remote users
        /// </summary>
        RemoteLocksCount = 8,

        /// <summary>
        /// Output gpio number for an input connection count
        /// </summary>
        OutputGpioCount = 9,

        /// <summary>
        /// Destinations counters in a gpio table
        /// </summary>
        DestinationCounters = 10,

        /// <summary>
        /// USERBIT represented as GpioCollection/>
        /// User bits
        /// </summary>
        UserBits = 11,

        /// <summary>
        /// GpioTableRow represented as Gpio"/>
        /// Row of the router gpio table
        /// </summary>
        GpioTableRow = 12,

        /// <summary>
        /// RoutingTableRow represented as CrosspointCollection/>
        /// Row of the router routing table
        /// </summary>
        RoutingTableRow = 13,

        /// <summary>
        /// Locks slot parameters
        /// <seealso cref="LockSlot"/>
        /// </summary>
        LockSlot = 20,

        /// <summary>
        /// Gpi slot parameters
        /// <seealso cref="GpiSlot"/>
        /// </summary>
        GpiSlot = 30,

        /// <summary>
        /// All gpio
        /// </summary>
        AllGpio = 95,

        /// <summary>
        /// GpioCollectionEditor options GUID
        /// </summary>
        OptionsGuid = 110,

        /// <summary>
        /// GPO source
        /// </summary>
        GpoSource = 189,

        /// <summary>
        /// GPO destination
        /// </summary>
        GpoDestination = 190,

        /// <summary>
        /// Gpio tally
        /// </summary>
        GpioTally = 510,

        /// <summary>
        /// Numbers are not contiguous: after 13 they jump to 20, 30, 95, 110, 189, 190, 510 and
        /// 830, so new entries must not reuse any existing value or assume a dense range.
        /// </summary>
        Extended = 830
    }
}
