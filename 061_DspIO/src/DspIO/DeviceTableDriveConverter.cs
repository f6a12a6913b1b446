using PRIRORA.RoutingEngine.IO;

namespace DspIO
{
    /// <summary>This class exists to wrap routables in routable legs.</summary>
    internal static class DeviceTableDriveConverter
    {
        /// <summary>
        /// Index every wrapped routable is placed on; AddCommand never uses another leg.
        /// </summary>
        public const int PrimaryLeg = 0;

        /// <summary>
        /// This method wraps the specified routable in a leg on the primary index
        /// </summary>
        /// <returns>A RoutableLeg for the routable</returns>
        public static RoutableLeg<TNameToken> AddCommand<TNameToken>(this TNameToken nameToken)
            where TNameToken : class, IRoutable
        {
            // Every routable gets the primary leg, so two calls on the same routable give legs
            // with the same index.
            const int leg = PrimaryLeg;
            return new RoutableLeg<TNameToken>(nameToken, leg);
        }
    }
}
