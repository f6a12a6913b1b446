/*
 * Declares enums for slot, DAW and tile selection, plus plugin host and plugin wrapper kinds, most
 * of them carrying display strings. The System.ComponentModel Description attribute gives members
 * their labels. The three selection enums also carry a MenuItemHeader string from the shared utils
 * library, and PluginHost adds a ShortDescription to two members. In every enum here the unset
 * member comes first, so it is value 0 and the default.
 */
using PRIRORA.UtilsLib;
using System.ComponentModel;

namespace PRIRORA.NetworkTypes.Enums.DawControl
{
    /// <summary>
    /// Slot1 and Slot2 are 1 and 2, so each slot's value equals its number.
    /// </summary>
    public enum OracleConnectionSlot
    {
        [Description("No Selection")]
        [MenuItemHeader("No slot selected")]
        NoSelectedSlot,

        [Description("Slot 1")]
        [MenuItemHeader("Slot 1")]
        Slot1,

        [Description("Slot 2")]
        [MenuItemHeader("Slot 2")]
        Slot2
    }

    /// <summary>
    /// Daw1 to Daw3 take 1 to 3, matching their numbers.
    /// </summary>
    public enum OracleSelectedControlRoomDaw
    {
        [Description("No Selection")]
        [MenuItemHeader("No DAW selected")]
        NoSelectedDaw,

        [Description("DAW 1")]
        [MenuItemHeader("DAW 1")]
        Daw1,

        [Description("DAW 2")]
        [MenuItemHeader("DAW 2")]
        Daw2,

        [Description("DAW 3")]
        [MenuItemHeader("DAW 3")]
        Daw3
    }

    /// <summary>
    /// Tile1 to Tile4 take 1 to 4, matching their numbers.
    /// </summary>
    public enum OracleSelectedControlRoomTile
    {
        [Description("No Selection")]
        [MenuItemHeader("No tile selected")]
        NoSelectedTile,

        [Description("Tile 1")]
        [MenuItemHeader("Tile 1")]
        Tile1,

        [Description("Tile 2")]
        [MenuItemHeader("Tile 2")]
        Tile2,

        [Description("Tile 3")]
        [MenuItemHeader("Tile 3")]
        Tile3,

        [Description("Tile 4")]
        [MenuItemHeader("Tile 4")]
        Tile4
    }

    /// <summary>
    /// Twenty host members follow NotSet, with values 1 to 20. ToString() yields the member name,
    /// which differs from the Description on several members, so display text has to come from the
    /// attribute.
    /// </summary>
    public enum PluginHost
    {
        [Description("None")]
        NotSet,

        [Description("Pro Tools")]
        ProTools,

        [Description("Logic Pro")]
        LogicPro,

        [Description("Cubase")]
        Cubase,

        [Description("Live")]
        AbletonLive,

        /// <summary>
        /// Only StudioOne and DigitalPerformer carry a ShortDescription; on every other member a
        /// lookup of that attribute finds none.
        /// </summary>
        [Description("Studio Pro/One")]
        [ShortDescription("Studio Pro")]
        StudioOne,

        [Description("Bitwig")]
        BitwigStudio,

        [Description("Reason")]
        Reason,

        [Description("REAPER")]
        Reaper,

        [Description("FL Studio")]
        FruityLoops,

        [Description("Cakewalk")]
        Cakewalk,

        [Description("Digital Performer")]
        [ShortDescription("DP")]
        DigitalPerformer,

        [Description("Ardour")]
        Ardour,

        [Description("Nuendo")]
        Nuendo,

        [Description("LUNA")]
        Luna,

        [Description("Waveform")]
        TracktionWaveform,

        [Description("Pyramix")]
        Pyramix,

        [Description("Garage Band")]
        GarageBand,

        [Description("DAW Host")]
        GenericDawHost,

        [Description("Samplitude")]
        Samplitude,

        [Description("Mixbus")]
        Mixbus
    }

    public enum PluginWrapperFormat
    {
        Unknown,
        Mono,
        Stereo
    }

    public enum PluginWrapperType
    {
        [Description("Unset")]
        HostNotSet,

        [Description("VST 2")]
        HostVst2,

        [Description("VST 3")]
        HostVst3,

        [Description("AAX")]
        HostAax,

        [Description("AU")]
        HostAu
    }
}
