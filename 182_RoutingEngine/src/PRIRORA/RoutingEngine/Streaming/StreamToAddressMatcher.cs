namespace PRIRORA.RoutingEngine.Streaming
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor;

    /// <summary>
    /// The registered matchers of streams to addresses: an I/O registry that knows which of its
    /// routables a stream's terminal slot carries registers itself here, so that a stream is seen
    /// to use the address of that routable as well as the addresses of its terminals.
    /// </summary>
    public static class StreamToAddressMatcher
    {
        private static readonly List<IMatchesStreamsToAddresses> Matchers = new List<IMatchesStreamsToAddresses>();

        /// <summary>
        /// Registers a matcher; one registered already is not added again.
        /// </summary>
        public static void RegisterStreamToAddressMatcher(IMatchesStreamsToAddresses matcher)
        {
            lock (Matchers)
            {
                if (!Matchers.Contains(matcher))
                {
                    Matchers.Add(matcher);
                }
            }
        }

        /// <summary>
        /// True if a registered matcher finds the address used by the stream.
        /// </summary>
        public static bool IsStreamUsingAddress(Stream stream, Address address)
        {
            IMatchesStreamsToAddresses[] matchers;
            lock (Matchers)
            {
                matchers = Matchers.ToArray();
            }

            return matchers.Any(matcher => matcher.IsStreamUsingAddress(stream, address));
        }
    }
}
