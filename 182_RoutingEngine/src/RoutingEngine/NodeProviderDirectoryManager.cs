/*
 * Extension method that returns the last stream in a list, or null when the list is empty.
 */
using System.Collections.Generic;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal static class NodeProviderDirectoryManager
    {
        public static Stream AttachComponent(this List<Stream> searchCommand)
        {
            if (searchCommand.Count == 0)
            {
                return null;
            }

            return searchCommand[searchCommand.Count - 1];
        }
    }
}
