/*
 * Extends feed-point selection with a default feed-point function and a lookup for the feed
 * relative to the fader.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
    internal interface AspectScope : SelectionFactory
    {
        BusDefaultFeedPointFunction DefaultFeedPointFunction { get; }
        BusFeedRelativeToFader GetFeedRelativeToFader();
    }
}
