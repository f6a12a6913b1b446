/*
 * Maps screen view menu root items onto the ServerLocation used to trigger screen refreshes. It
 * also tests whether an item is one of the two channel views.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    public static class ScreenViewMenuRootItemHelpers
    {
            /// <summary>
            /// Convert menu item enum type to ServerLocation, used by ScreenSync code to trigger the
            /// correct forcefresh
            /// </summary>
            public static ServerLocation ToServerLocation(this ScreenViewMenuRootItem screenViewMenuRootItem)
            {
                // ChannelView and ChannelView2 map to separate locations, ChannelView1 and
                // ChannelView2.
                switch (screenViewMenuRootItem)
                {
                   case ScreenViewMenuRootItem.ChannelView: return ServerLocation.ChannelView1;
                   case ScreenViewMenuRootItem.ChannelView2: return ServerLocation.ChannelView2;
                   case ScreenViewMenuRootItem.Setup: return ServerLocation.SetupMenu;
                   case ScreenViewMenuRootItem.Automation: return ServerLocation.AutomationMenu;
                   case ScreenViewMenuRootItem.Overview: return ServerLocation.OverviewScreen;
                   case ScreenViewMenuRootItem.Effects: return ServerLocation.EffectsMenu;
                   // Any item outside the six cases asserts and then still returns Standalone, so
                   // callers get a value if the assertion returns.
                   default:
                       // Fail, in case valid input is incomplete in the switch
                       PriroraAssert.Assert(false,
                           "ScreenViewMenuItemHelpers.ToServerLocation: no known location for " + screenViewMenuRootItem.ToString());
                       return ServerLocation.Standalone;
                }
            }

            /// <summary>
            /// Holds the same two items that have their own ChannelView locations in
            /// ToServerLocation. IsAChannelView below is a membership check on this set.
            /// </summary>
            private static readonly HashSet<ScreenViewMenuRootItem> s_screenViewChannelViews = new HashSet<ScreenViewMenuRootItem>()
        {
            ScreenViewMenuRootItem.ChannelView,
            ScreenViewMenuRootItem.ChannelView2
        };

            public static bool IsAChannelView(this ScreenViewMenuRootItem screenViewMenuRootItem) => s_screenViewChannelViews.Contains(screenViewMenuRootItem);
        }
}
