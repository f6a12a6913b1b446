/*
 * Works out which graphics application the application-view select list shows on the screen for
 * this tile, and passes that application's server location to SetAssociatedAppServerLocation. The
 * constructor looks up the tile's screen type in the console hardware configuration. Only if the
 * lookup succeeds does it subscribe to the select list. Each list update is scanned for shown
 * graphics entries on this screen, and the result replaces the previous location.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;

using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes.ApplicationViewControllerArgs;

namespace PRIRORA.GraphicsAssignerLib
{
    public class AppifiedFlipAndFollowGroupAssigner : ConnectingFlipAndFollowGroupAssigner
    {
        /// <summary>
        /// Only these three root items count as graphics applications, so any other entry is
        /// ignored even when it is shown on this screen.
        /// </summary>
        private static readonly HashSet<ScreenViewMenuRootItem> ScreenViewMenuRootItemGraphics =
            new HashSet<ScreenViewMenuRootItem>
            {
                ScreenViewMenuRootItem.GraphicsLeft,
                ScreenViewMenuRootItem.GraphicsRight,
                ScreenViewMenuRootItem.GraphicsProductionBridge
            };

        private readonly ScreenID mScreenId;

        public AppifiedFlipAndFollowGroupAssigner(int tileId, int stripOffset, int bayRegular, IHandlesQueryEvents queryInterface, bool spillable = false) : base(tileId, stripOffset, bayRegular,  queryInterface, spillable)
        {
            ScreenType screenType;
            if (ConsoleHardwareConfigStore.GetScreenTypeForTileId(tileId, out screenType))
            {
                mScreenId = ScreenTypeHelpers.ToScreenId(screenType);

                var applicationSelectFunction = new EventAssignerControl("ApplicationViewSelectFunction", AssignerRegularity.ApplicationViewSelectList, bayRegular);
                applicationSelectFunction.DisplayChanged += ApplicationViewSelectListControlOnDisplayChanged;
                Assigner.TheAssigner.AssignByName(applicationSelectFunction, "ApplicationViewSelectFunction");
            }
            else
            {
                // No subscription is made in this branch, so the handler never runs for this tile.
                mScreenId = 0;
            }
        }

        private void ApplicationViewSelectListControlOnDisplayChanged(object sender, ValueEventArgs e)
        {
            // Find the application selected on this tile
            ApplicationViewSelectListValueEventArgs ape = e as ApplicationViewSelectListValueEventArgs;
            // Any other payload type triggers an assert and leaves the current association
            // unchanged.
            if (ape == null)
            {
                PriroraAssert.Assert(false, "AppifiedFlipAndFollowGroupAssigner.ApplicationViewSelectListControlOnDisplayChanged received unsupported value type " + e.GetType());
                return;
            }

            ServerLocation? appServerLocation = null;
            // Later matches overwrite earlier ones, so if two graphics entries are shown for this
            // screen, the last one in list order wins.
            foreach (var v in ape.ApplicationViewSelectList)
            {
                if (v.ScreenId == mScreenId && v.Show && ScreenViewMenuRootItemGraphics.Contains(v.ApplicationName))
                {
                    appServerLocation = v.ApplicationName.ToServerLocation();
                }
            }

            // This call is made on every update, including with null when nothing matches.
            SetAssociatedAppServerLocation(appServerLocation);
        }
    }
}
