/*
 * Returns the last stream in a list, or null when the list is empty, so callers can find the
 * feeding stream.
 */
using System.Collections.Generic;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal static class StreamListExtensions
    {
        public static Stream LastStream(this List<Stream> streams)
        {
            if (streams.Count == 0)
            {
                return null;
            }

            return streams[streams.Count - 1];
        }
    }
}
