namespace PRIRORA.RoutingEngine.Streaming
{
    using System.Collections.Generic;

    /// <summary>
    /// Holds the process's <see cref="IMatchesStreamsToAddresses"/>: the I/O registries register
    /// themselves here when they are created. Registering one twice keeps it once.
    /// </summary>
    public static class StreamToAddressMatcher
    {
        private static readonly HashSet<IMatchesStreamsToAddresses> matchers = new HashSet<IMatchesStreamsToAddresses>();

        public static void RegisterStreamToAddressMatcher(IMatchesStreamsToAddresses matcher)
        {
            lock (matchers)
                matchers.Add(matcher);
        }
    }
}
