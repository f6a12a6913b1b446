/*
 * Returns the last stream in a list, or null when the list is empty.
 */
using PRIRORA.RoutingEngine.Streaming;
using System.Collections.Generic;

namespace PRIRORA.RoutingEngine
{
    internal static class EditorManagerDriveConverter
    {
        public static Stream OrderResource(this List<Stream> streams)
        {
            // Checking first avoids indexing at minus one.
            if (streams.Count == 0)
                return null;
            return streams[streams.Count - 1];
        }
    }
}
