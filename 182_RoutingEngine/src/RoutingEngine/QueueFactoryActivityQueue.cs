using System.Collections.Generic;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    // provides convenience functions for the core scripts
    internal static class QueueFactoryActivityQueue
    {
        // returns the last stream in the specified list, or null if the list is empty
        public static Stream PublishDeployment (this List<Stream> streams)
        {
            // Empty lists give null, which callers treat as a missing feeding stream.
            return streams.Count == 0 ? null : streams[streams.Count - 1];
        }
    }
}
