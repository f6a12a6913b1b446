/*
 * Defines control geometry identifiers numbered implicitly from NotSet = 0, each with a
 * Description string; no member has an explicit value, so inserting or reordering members shifts
 * every later number.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum OControlGeometry
    {
        /// <summary>
        /// NotSet, the Chevron and path members, and the Previous, Next, Jump and LinkingChain
        /// members all share one identical Description, so a lookup from Description text back to a
        /// member cannot tell them apart.
        /// </summary>
        [Description("")]
        NotSet,
        [Description("Error")]
        ErrorCircleRegular,
        [Description("Notification")]
        Notification,
        [Description("Home")]
        Home,
        /// <summary>
        /// Description text need not match the member name: System reads "Settings", Tools "Setup",
        /// Gears "Advanced", Save "Update" and Remote "Network".
        /// </summary>
        [Description("Settings")]
        System,
        [Description("Help")]
        Help,
        [Description("Processing")]
        Processing,
        [Description("Audio Paths")]
        AudioPaths,
        [Description("Firmware Update")]
        Firmware,
        [Description("Connect")]
        Connection,
        [Description("Projects")]
        Projects,
        [Description("Snapshots")]
        Snapshots,
        /// <summary>
        /// SnapFilters, StoreFilter and RecallFilter are labelled Filters, Store and Recall.
        /// </summary>
        [Description("Filters")]
        SnapFilters,
        [Description("Store")]
        StoreFilter,
        [Description("Recall")]
        RecallFilter,
        [Description("Overview")]
        Overview,
        [Description("Setup")]
        Tools,
        [Description("Desk Presets")]
        DeskPresets,
        [Description("Surface")]
        Surface,
        [Description("Advanced")]
        Gears,
        /// <summary>
        /// Chevron0 to Chevron3 take values 20 to 23.
        /// </summary>
        [Description("")]
        Chevron0,
        [Description("")]
        Chevron1,
        [Description("")]
        Chevron2,
        [Description("")]
        Chevron3,
        [Description("")]
        MonoOddPath,
        [Description("")]
        MonoEvenPath,
        [Description("")]
        StereoPath,
        [Description("")]
        StereoLinkShape,
        [Description("Racks")]
        RackFirmware,
        [Description("Tiles")]
        TileFirmware,
        [Description("Back")]
        Back,
        [Description("Update")]
        Save,
        [Description("DAW Ctrl")]
        DawCtrl,
        [Description("Linking")]
        Linking,
        [Description("Quicklink")]
        QuickLink,
        [Description("Network")]
        Remote,
        [Description("Monitors")]
        Monitors,
        [Description("Close")]
        Close,
        [Description("Immersive")]
        Immersive,
        /// <summary>
        /// BinIcon, BinIconOutline, the DragAndDrop icons and the FlyoutMenu corners use their own
        /// member name as Description.
        /// </summary>
        [Description("BinIcon")]
        BinIcon,
        [Description("BinIconOutline")]
        BinIconOutline,
        [Description("")]
        Previous,
        [Description("")]
        JumpPrevious,
        [Description("")]
        Next,
        [Description("")]
        JumpNext,
        [Description("")]
        LinkingChain,
        [Description("DragAndDropActiveIcon")]
        DragAndDropActiveIcon,
        [Description("DragAndDropDisabledIcon")]
        DragAndDropDisabledIcon,
        [Description("Channel")]
        ChannelDetail,
        /// <summary>
        /// The four Rounded corners take 49 to 52 and the plain corners 53 to 56, in the same
        /// TopLeft, TopRight, BottomLeft, BottomRight order.
        /// </summary>
        [Description("FlyoutMenuTopLeftRounded")]
        FlyoutMenuTopLeftRounded,
        [Description("FlyoutMenuTopRightRounded")]
        FlyoutMenuTopRightRounded,
        [Description("FlyoutMenuBottomLeftRounded")]
        FlyoutMenuBottomLeftRounded,
        [Description("FlyoutMenuBottomRightRounded")]
        FlyoutMenuBottomRightRounded,
        [Description("FlyoutMenuTopLeft")]
        FlyoutMenuTopLeft,
        [Description("FlyoutMenuTopRight")]
        FlyoutMenuTopRight,
        [Description("FlyoutMenuBottomLeft")]
        FlyoutMenuBottomLeft,
        [Description("FlyoutMenuBottomRight")]
        FlyoutMenuBottomRight,
    }
}
