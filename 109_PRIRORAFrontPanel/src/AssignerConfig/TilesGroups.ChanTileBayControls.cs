/*
 * Builds the front-panel control-group tree for the channel-tile bay, once for each control-group
 * specifier tied to the tiles board. For each specifier it creates an outer group of side
 * controls. Under it hang two nested groups that reuse the specifier's regularity and regular, a
 * set of controls repeated per bank, and a strips group holding twelve per-strip groups. The strip
 * numbers are taken from the specifier's regular, so each specifier covers its own run of twelve
 * strips.
 */
using System.Security.Cryptography;
using System.Text;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    partial class TilesGroups : GroupBuilder
    {
        #region ControlGroups
        private void BuildChanTileBayControlGroups()
        {
            // The board-type enum value is turned into an int and then cast to AssignerRegularity,
            // so the lookup depends on the two enums sharing the same numeric value.
            int uniqueBoardId = (int)FrontPanelBoardType.Tiles;

            // Each specifier yields an independent bay group; nothing built in one pass is shared
            // with the next.
            foreach (ControlGroupSpecifier cgs in GetControlGroupSpecifiers((AssignerRegularity)uniqueBoardId))
            {
                // The outer group's id comes from the specifier, so each specifier's bay group
                // gets its own id even though the same suffix string is used every time.
                ControlGroup cg_chantilebay = new ControlGroup(cgs.ToControlGroupId("ChanTileBayControls"));

                cg_chantilebay.AddControl("ChanTile.Side.Menu.Flag", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.Menu.BitmapDisplay", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.Menu.BitmapDisplay.FlipToFader", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.Menu.BitmapDisplay.ShowFollowDetail", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.Menu.BitmapDisplay.QueriedPathLabel", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.Menu.BitmapDisplay.QueryState", null, null, null, AssignerControlLocation.FrontPanel);

                // Unlike the outer group, this nested group is named by a fixed string and takes
                // the specifier's Regularity and Regular directly, with a trailing 0.
                ControlGroup cg_quickscroll = new ControlGroup("QuickScrollSelectorGroup", cgs.Regularity, cgs.Regular, 0);
                // The nested group is attached to the outer group before it is filled, and
                // controls are then added to the nested group through the same reference.
                cg_chantilebay.AddControlGroup(cg_quickscroll);

                // Only the five switches from here to the EnterSwitch go into the quick-scroll
                // group.
                cg_quickscroll.AddControl("ChanTile.Side.AssignableModeUpSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                cg_quickscroll.AddControl("ChanTile.Side.AssignableModeDownSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                cg_quickscroll.AddControl("ChanTile.Side.AssignableModeUpSwitch.PH", null, null, null, AssignerControlLocation.FrontPanel);
                cg_quickscroll.AddControl("ChanTile.Side.AssignableModeDownSwitch.PH", null, null, null, AssignerControlLocation.FrontPanel);
                cg_quickscroll.AddControl("ChanTile.Side.EnterSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                // From here on, controls are added to the outer bay group again, not to the
                // quick-scroll group.
                cg_chantilebay.AddControl("ChanTile.Side.MenuSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.UserSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.FlipSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.FlipSwitch.PH", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.Layer.Flag", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.Layer.BitmapDisplay", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.LayerUpSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.LayerDownSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.ScreenSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                cg_chantilebay.AddControl("ChanTile.Side.ScreenSwitch.PH", null, null, null, AssignerControlLocation.FrontPanel);
                
                // The same four control names are added once per bank index, and the regular
                // argument tells the copies apart, so the number of entries follows the count
                // returned for PerBank.
                foreach (int bankIndex in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBank))
                {
                    cg_chantilebay.AddControl("ChanTile.Side.Bank.Flag", regular: bankIndex, location: AssignerControlLocation.FrontPanel);
                    cg_chantilebay.AddControl("ChanTile.Side.Bank.BitmapDisplay", regular: bankIndex, location: AssignerControlLocation.FrontPanel);
                    cg_chantilebay.AddControl("ChanTile.Side.Bank.BitmapDisplay.Name", regular: bankIndex, location: AssignerControlLocation.FrontPanel);
                    cg_chantilebay.AddControl("ChanTile.Side.CallSwitch", regular: bankIndex, location: AssignerControlLocation.FrontPanel);
                }

                // Built like the quick-scroll group: a fixed name, the specifier's regularity and
                // regular, attached to the outer group and then filled.
                var swapswitchgrp = new ControlGroup("SwapSwitchGroup", cgs.Regularity, cgs.Regular, 0);
                cg_chantilebay.AddControlGroup(swapswitchgrp);
                swapswitchgrp.AddControl("ChanTile.Side.SwapSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                swapswitchgrp.AddControl("ChanTile.Side.SwapSwitch.PH", null, null, null, AssignerControlLocation.FrontPanel);
                // The per-bank CallSwitch.PH entries go into the swap-switch group, while the
                // plain per-bank CallSwitch entries above stay in the outer group.
                foreach (int bankIndex in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBank))
                {
                    swapswitchgrp.AddControl("ChanTile.Side.CallSwitch.PH", regular: bankIndex, location: AssignerControlLocation.FrontPanel);
                }

                #region Strips
                {
                    // The strips container gets a specifier-derived id like the outer group, so
                    // each bay has its own strips group.
                    var cg_chantilebay_strips = new ControlGroup(cgs.ToControlGroupId("ChanTileBayControls.Strips"));
                    cg_chantilebay.AddControlGroup(cg_chantilebay_strips);

                    // Regulars are assumed to start at 1, and each bay spans twelve strips: a
                    // Regular of 1 gives strips 1 through 12, and a Regular of 3 gives (3 - 1) *
                    // 12 + 1 = 25 through 36.
                    var firstStripRegular = (cgs.Regular - 1) * 12 + 1;
                    // The upper bound firstStripRegular + 11 includes both ends, so the loop runs
                    // exactly twelve times.
                    for (int stripIndex = firstStripRegular; stripIndex <= firstStripRegular + 12 - 1; stripIndex++)
                    {
                        // Every strip group has the same name and is told apart by PerStrip
                        // regularity with the absolute strip index, not by an index inside the
                        // bay.
                        var cg_strip = new ControlGroup("ChanTileBayControls.Strip", AssignerRegularity.PerStrip, stripIndex, 0);
                        cg_chantilebay_strips.AddControlGroup(cg_strip);

                        // These two bitmap-display controls pass regular 0 by name, while the
                        // remaining strip controls leave the same arguments null.
                        cg_strip.AddControl("ChanTile.Strip.BitmapDisplay.FlipToFader", regular: 0, location: AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.BitmapDisplay.QueryFaders", regular: 0, location: AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.FPLabel", null, null, null, AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.TopLeftFPSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.TopLeftFPSwitch.Label", null, null, null, AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.Encoder.Position", null, null, null, AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.Encoder.Switch", null, null, null, AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.Encoder.Touch", null, null, null, AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.BottomLeftFPSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.BottomLeftFPSwitch.Label", null, null, null, AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.BottomRightFPSwitch", null, null, null, AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.BottomRightFPSwitch.Label", null, null, null, AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.Fader.Position", null, null, null, AssignerControlLocation.FrontPanel);
                        cg_strip.AddControl("ChanTile.Strip.Fader.Touch", null, null, null, AssignerControlLocation.FrontPanel);
                    }
                }
                #endregion // Strips
            }
        }
        #endregion //ControlGroups
    }
}
