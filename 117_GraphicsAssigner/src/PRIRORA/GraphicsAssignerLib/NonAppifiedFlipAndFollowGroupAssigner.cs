/*
 * Links a flip-and-follow group assigner's tile to the front-panel app server location while that
 * tile is the configured follow-detail tile, and to no location otherwise. The constructor sets
 * this once and then reevaluates it each time the configured follow-detail tile changes.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;

namespace PRIRORA.GraphicsAssignerLib
{
    public class NonAppifiedFlipAndFollowGroupAssigner : ConnectingFlipAndFollowGroupAssigner
    {
        public NonAppifiedFlipAndFollowGroupAssigner(int tileId, int stripOffset, int bayRegular, Query.IHandlesQueryEvents queryInterface, bool spillable = false)
            : base(tileId, stripOffset, bayRegular, queryInterface, spillable)
        {
            ConsoleHardwareConfigStore.FollowDetailTileIdChanged += FollowDetailTileIdChanged;
            UpdateAssociatedAppServerLocation();
        }

        private void UpdateAssociatedAppServerLocation()
        {
            int? followId = ConsoleHardwareConfigStore.GetFollowDetailTileId();
            // A null follow id never equals m_tileId, so when no tile is configured, the location
            // is cleared.
            SetAssociatedAppServerLocation(m_tileId == followId
                ? (ServerLocation?)ServerLocation.FrontPanel
                : (ServerLocation?)null);
        }

        private void FollowDetailTileIdChanged(object sender, ConsoleHardwareConfigStore.FollowDetailTileIdEventArgs e)
        {
            UpdateAssociatedAppServerLocation();
        }
    }
}
