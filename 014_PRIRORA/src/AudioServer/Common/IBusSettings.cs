/*
 * Interfaces for bus feed settings: the valid feed points, plus a default feed point function and
 * the feed position relative to the fader.
 */
using System.Collections.Generic;

namespace AudioServer.Common
{
    internal interface BuilderQueue : MenuItemHelper
    {
        PRIRORA.AudioServer.Common.ProcessingBlockLib.BusDefaultFeedPointFunction DefaultFeedPointFunction { get; }
        PRIRORA.NetworkTypes.BusFeedRelativeToFader GetFeedRelativeToFader();
    }

    internal interface MenuItemHelper
    {
        IReadOnlyList<PRIRORA.NetworkTypes.BusFeedPoint> ValidFeedPoints { get; }
    }
}
