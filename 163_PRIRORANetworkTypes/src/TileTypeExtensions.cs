/*
 * Maps each TileType to hardware capabilities through extension methods, each a fixed membership
 * test over enum values. The sets overlap. For example, Ts300MasterWithTiny counts as a master, a
 * Ts300 centre and a single-FPGA type, and has a tiny screen, focus fader, PFL button and power
 * status switches, but no master fader or strip lights. Every method except HasBitmapDisplays
 * lists the types that match, so a newly added TileType returns false from them until it is
 * listed. HasBitmapDisplays instead lists exclusions, so a new type returns true there.
 */
namespace PRIRORA.NetworkTypes
{
    public static class TileTypeExtensions
    {
        /// <summary>
        /// True only for LiveChannel, BroadcastChannel and Ts300Channel.
        /// </summary>
        public static bool IsChannelTileType(this TileType tileType)
        {
            return tileType == TileType.LiveChannel || tileType == TileType.BroadcastChannel || tileType == TileType.Ts300Channel;
        }

        /// <summary>
        /// Tests the same three types as HasSmallScreen, so the two results always agree.
        /// </summary>
        public static bool IsControlTileType(this TileType tileType)
        {
            return tileType == TileType.LiveControl || tileType == TileType.BroadcastControl || tileType == TileType.Lx50Control;
        }

        /// <summary>
        /// Covers the six listed L-series masters, BroadcastMaster and both Ts300 masters.
        /// HasFocusFader tests exactly this set, while HasMasterFader leaves out the two Ts300
        /// masters.
        /// </summary>
        public static bool IsMasterTileType(this TileType tileType)
        {
            return tileType == TileType.L500Master ||
                tileType == TileType.L100Master ||
                tileType == TileType.L200Master ||
                tileType == TileType.L300Master ||
                tileType == TileType.L450Master ||
                tileType == TileType.L650Master ||
                tileType == TileType.BroadcastMaster ||
                tileType == TileType.Ts300Master ||
                tileType == TileType.Ts300MasterWithTiny;
        }

        /// <summary>
        /// Only BroadcastTcrPower matches; it also reports power status switches.
        /// </summary>
        public static bool IsTcrSpecificTileType(this TileType tileType)
        {
            return tileType == TileType.BroadcastTcrPower;
        }

        /// <summary>
        /// Both Ts300 masters and the Ts300 channel; IsTs300CentreTileType narrows this to the two
        /// masters.
        /// </summary>
        public static bool IsSingleFpgaTileType(this TileType tileType)
        {
            return tileType == TileType.Ts300Master ||
                tileType == TileType.Ts300MasterWithTiny ||
                tileType == TileType.Ts300Channel;
        }

        public static bool IsTs300CentreTileType(this TileType tileType)
        {
            return tileType == TileType.Ts300Master ||
                tileType == TileType.Ts300MasterWithTiny;
        }

        /// <summary>
        /// NucleusX matches no other test here except HasBitmapDisplays, which is true for it
        /// because that test works by exclusion.
        /// </summary>
        public static bool IsNucleusXTileType(this TileType tileType)
        {
            return tileType == TileType.NucleusX;
        }

        /// <summary>
        /// Unknown, LiveExpander, LiveControl and Lx50Control return false. Every other value
        /// returns true, including NucleusX and BroadcastControl.
        /// </summary>
        public static bool HasBitmapDisplays(this TileType tileType)
        {
            // LX50 control tile has an I2C exapnder on it's motherboard for expanding the number of 
            // buttons, but no bitmap displays.
            // Live Expanders have expanders, but no bitmap displays.
            return (tileType != TileType.Unknown &&
                tileType != TileType.LiveExpander &&
                tileType != TileType.LiveControl &&
                tileType != TileType.Lx50Control);
        }

        public static bool HasSmallScreen(this TileType tileType)
        {
            return tileType == TileType.LiveControl ||
                tileType == TileType.BroadcastControl ||
                tileType == TileType.Lx50Control;
        }

        /// <summary>
        /// Only Ts300MasterWithTiny; plain Ts300Master returns false.
        /// </summary>
        public static bool HasTinyScreen(this TileType tileType)
        {
            return tileType == TileType.Ts300MasterWithTiny;
        }

        /// <summary>
        /// Includes LiveControl, Lx50Control and BroadcastControl, the L100, L200, L300, L450 and
        /// L650 masters but not L500Master, plus LiveExpander and LiveMiscFuncTile.
        /// </summary>
        public static bool HasStripLights(this TileType tileType)
        {
            return tileType == TileType.LiveControl ||
                tileType == TileType.Lx50Control ||
                tileType == TileType.L100Master ||
                tileType == TileType.L200Master ||
                tileType == TileType.L300Master ||
                tileType == TileType.L450Master ||
                tileType == TileType.L650Master ||
                tileType == TileType.BroadcastControl ||
                tileType == TileType.LiveExpander ||
                tileType == TileType.LiveMiscFuncTile;
        }

        /// <summary>
        /// Compared with HasStripLights, BroadcastControl, L450Master and L650Master are absent,
        /// while BroadcastTcrPower and Ts300MasterWithTiny are added.
        /// </summary>
        public static bool HasPowerStatusSwitches(this TileType tileType)
        {
            return tileType == TileType.LiveControl ||
                tileType == TileType.Lx50Control ||
                tileType == TileType.L100Master ||
                tileType == TileType.L200Master ||
                tileType == TileType.L300Master ||
                tileType == TileType.LiveExpander ||
                tileType == TileType.BroadcastTcrPower ||
                tileType == TileType.LiveMiscFuncTile ||
                tileType == TileType.Ts300MasterWithTiny;
        }

        /// <summary>
        /// This is the IsMasterTileType set minus Ts300Master and Ts300MasterWithTiny, which have a
        /// focus fader but no master fader.
        /// </summary>
        public static bool HasMasterFader(this TileType tileType)
        {
            return tileType == TileType.L500Master ||
                tileType == TileType.L100Master ||
                tileType == TileType.L200Master ||
                tileType == TileType.L300Master ||
                tileType == TileType.L450Master ||
                tileType == TileType.L650Master ||
                tileType == TileType.BroadcastMaster;
        }

        public static bool HasFocusFader(this TileType tileType)
        {
            return tileType == TileType.L500Master ||
                tileType == TileType.L100Master ||
                tileType == TileType.L200Master ||
                tileType == TileType.L300Master ||
                tileType == TileType.L450Master ||
                tileType == TileType.L650Master ||
                tileType == TileType.BroadcastMaster ||
                tileType == TileType.Ts300Master ||
                tileType == TileType.Ts300MasterWithTiny;
        }

        /// <summary>
        /// Is this a channel tile or a master tile whose display shows channel info?
        /// </summary>
        /// <param name="tileType"></param>
        /// <returns></returns>
        public static bool HasPflButton(this TileType tileType)
        {
            // Matches the Broadcast and Ts300 channels and the Broadcast and Ts300 masters;
            // LiveChannel and the L-series masters return false.
            return tileType == TileType.Ts300Channel ||
                tileType == TileType.BroadcastChannel ||
                tileType == TileType.BroadcastMaster ||
                tileType == TileType.Ts300Master ||
                tileType == TileType.Ts300MasterWithTiny;
        }
    }
}
