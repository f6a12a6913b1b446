using System.Collections.Generic;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
    /// <summary>
    /// Dictates the feed points which a given part is allowed to use,
    /// according to its place within the relevant bus system.
    /// </summary>
    internal interface SelectionFactory
    {
        /// <summary>
        /// The feed points this part may select; choices outside this list are not allowed for it.
        /// </summary>
        IReadOnlyList<BusFeedPoint> ValidFeedPoints { get; }
    }
}
