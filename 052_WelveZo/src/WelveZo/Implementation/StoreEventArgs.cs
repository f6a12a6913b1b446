using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Interface to extend the CM dispatchers with an interface for sending 
    /// CM responses back to the dante kernel driver.
    /// </summary>
    internal interface StoreEventArgs
    {
        /// <summary>
        /// Gets the value returned to the dante driver in responses.
        /// </summary>
        uint AddLineAndClearServer { get; }

        /// <summary>
        /// Builds a window that can be then sent in a response when this is complete.
        /// </summary>
        /// <param name="bytesToConsume">The bytes to consume.</param>
        /// <returns>Any bytes remaining from the window that was passed in.</returns>
        IEnumerable<uint> BatchBuildWindowAndClearServer(IEnumerable<uint> bytesToConsume);
    }
}
