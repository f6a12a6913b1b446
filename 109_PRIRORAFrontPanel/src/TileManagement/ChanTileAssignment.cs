/*
 * Binds one channel tile's controls to assigner functions. The constructor first wires
 * flip-and-follow and strip-encoder tracking for the tile. It then builds a bay-wide static group,
 * a per-strip query group and a per-strip bank group, and records one select-switch control id per
 * strip. It hands the matching select functions, with the strip bank assigner, to the tile
 * select-switch manager for the bay, and finally runs DoAssignment. DoAssignment pushes the
 * current test mode into each group assigner and rebinds every select switch to either its normal
 * or its test function, so calling it again makes the bindings follow a change of test mode.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.FrontPanel.Shared.TileManagement;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.FrontPanel.TileManagement
{
    /// <summary>
    /// This class deals with the chan tile(s) specifically
    /// it deals with quickscroll, query and other things specific to each chan tile that aren't catered for either
    /// by watch dog assigner or a bay assigner.
    /// </summary>
    public class ChanTileAssignment : ControlSurfaceInfo.TileAssignment
    {
        #region static state
        /// <summary>
        /// Static, so one selector instance is shared by every channel tile; the constructor only
        /// traces whether it exists.
        /// </summary>
        private static readonly TileQuickScrollSelector s_quickScrollerAssigner = new TileQuickControlScrollSelector();
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ChanTileAssignment");
        #endregion

        #region assigners
        /// <summary>
        /// Set once in the constructor; DoAssignment checks each of these for null, so it does
        /// nothing harmful if it runs before they are assigned.
        /// </summary>
        private readonly TileStaticGroupAssigner m_bay;
        private readonly TileQueryBankGroupAssigner m_queryButtonAssigner;
        private readonly TileBankGroupAssigner m_stripAssigner;
        #endregion

        /// <summary>
        /// One entry per strip, filled in the constructor and walked on every DoAssignment pass;
        /// the list is not changed after construction.
        /// </summary>
        private readonly List<NetworkControlId> m_selectControlIds = new List<NetworkControlId>();

        /// <summary>
        /// Keeps the control's regularity, regular and index, so strip 9's switch maps to select
        /// function regular 9. The constructor and DoAssignment both use this mapping, so the bank
        /// given to the select-switch manager names the same functions the switches are bound to.
        /// </summary>
        private static NetworkFunctionId GetSelectFunctionId(ControlId selectSwitchControlId)
        {
            return new NetworkFunctionId(
                "ChanTile.Strip.SelectFunction",
                selectSwitchControlId.Regularity,
                selectSwitchControlId.Regular,
                selectSwitchControlId.Index,
                AssignerFunctionLocation.Here);
        }

        protected sealed override void DoAssignment()
        {
            // Read once so every assigner and switch in this pass sees the same mode.
            var testMode = InTestMode;
            if (m_queryButtonAssigner != null) m_queryButtonAssigner.SetTestMode(testMode);
            if (m_stripAssigner != null) m_stripAssigner.SetTestMode(testMode);
            if (m_bay != null) m_bay.SetTestMode(testMode);
            foreach (var controlId in m_selectControlIds)
            {
                NetworkFunctionId functionId;

                // The test function keeps the switch's own coordinates, so each strip still has a
                // distinct function while testing.
                if (testMode)
                {
                    functionId = new NetworkFunctionId(
                        "ChanTile.TestSelectSwitchFunction",
                        controlId.Regularity,
                        controlId.Regular,
                        controlId.Index,
                        AssignerFunctionLocation.Here);
                }
                else
                {
                    functionId = GetSelectFunctionId(controlId);
                }
                // Runs for every switch on every pass, so each binding reflects the mode read
                // above.
                Assigner.TheAssigner.AssignById(controlId, functionId);
            }
        }


        /// <summary>
        /// Strip numbering starts at stripOffset: with numStrips 4 and stripOffset 8, the select
        /// switches get regulars 8, 9, 10 and 11.
        /// </summary>
        public ChanTileAssignment(int tileId, int bayRegular, int numStrips, int stripOffset)
            : base(tileId)
        {
            // control all the connection stuff on the flippers and follow
            new NonAppifiedFlipAndFollowGroupAssigner(tileId, stripOffset, bayRegular, Singleton<QueryManager>.Instance, true);

            // encoders on strips will track the faders on the mixer
            StripEncoderLabelGroupAssigner.RegisterChanTile(tileId, bayRegular);

            s_trace.TraceEvent(TraceEventType.Information, 0, "Assigning ChanTileBayFunctions");
            s_trace.TraceEvent(TraceEventType.Information, 0, " Quickscroller is {0}", s_quickScrollerAssigner == null ? "null" : "valid");            
            
            // static assigners for functions that are always present
            m_bay = new TileStaticGroupAssigner(
                "ChanTileBayControls", AssignerRegularity.PerBay, bayRegular, 0,
                "ChanTileBayFunctions", AssignerRegularity.PerBay, bayRegular, 0,
                "ChanTileBayTestFunctions", AssignerRegularity.PerBay, bayRegular, 0,
                null);

            // strip specific stuff
            // query assigner for query button on strips
            m_queryButtonAssigner = new TileQueryBankGroupAssigner(
                "ChanTile.QueryControls",
                AssignerRegularity.PerStrip,
                "ChanTile.QueryFunctions",
                "ChanTile.DisableQueryFunctions",
                bayRegular,
                tileId,
                "ChanTile.QueryTestFunctions",
                true,
                Singleton<QueryManager>.Instance);

            // assigner for bank of controls on each strip
            m_stripAssigner = new TileBankGroupAssigner(
                "ChanTileStripControls", AssignerRegularity.PerStrip,
                "ChanTileStripFunctions",
                bayRegular,
                tileId,
                "ChanTileStripTestFunctions",
                true);

            // With numStrips 0 or less the list stays empty, so no select switches are bound and
            // the bank passed on below is empty.
            for (int i = 0; i < numStrips; i++)
            {
                m_selectControlIds.Add(
                    new NetworkControlId(
                        "ChanTile.Strip.SelectSwitch",
                        AssignerRegularity.PerStrip,
                        i + stripOffset,
                        0,
                        AssignerControlLocation.ControlSurface));
            }

            // Select is lazy, so the ids are produced whenever AddBank or a later caller
            // enumerates them; this is stable only because the list is not modified afterwards.
            var selectFunctions = m_selectControlIds.Select(GetSelectFunctionId);

            // Registers this bay's select functions together with the strip bank assigner.
            GraphicsAssignerLib.SelectSwitchManager.TileSelectSwitchManager.Instance.AddBank(bayRegular, selectFunctions, m_stripAssigner);
            // Called last, after every field is assigned, so none of the null checks in
            // DoAssignment skip anything on this first pass.
            DoAssignment();
        }
    }
}
