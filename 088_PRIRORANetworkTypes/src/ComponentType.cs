/*
 * Identifies the kinds of networked component, numbered 0 to 56, most carrying a display label in
 * a Description attribute. An unassigned value defaults to UnSet, whose label reads "Unknown".
 * Numbered families such as meter bridge screens and control surfaces are not laid out in one
 * contiguous block, so no single fixed offset turns a member's number suffix into its value.
 */
namespace PRIRORA.NetworkTypes {
    using ProtoBuf;
    using System.ComponentModel;

    public enum ComponentType {
        [Description("Unknown")]
        UnSet = 0,
        [Description("Front Panel")]
        FrontPanel = 1,
        [Description("Overview")]
        OverviewScreen = 2,
        [Description("Audio Server")]
        AudioServer = 3,
        [Description("Preview Audio Server")]
        AudioServerPreview = 4,
        [Description("Meters Display")]
        MetersDisplay = 5,
        [Description("Control Surface")]
        ControlSurface = 6,
        [Description("Small Screen")]
        SmallScreen = 7,
        [Description("Meter Data Manager")]
        MeterDataManager = 8,
        /// <summary>
        /// TestHarness and OscEndPoint are the only members here without a Description attribute.
        /// </summary>
        TestHarness = 9,
        OscEndPoint = 10,
        /// <summary>
        /// MeterBridge is labelled as screen 1 but sits at 11. Screens 2 to 5 follow at 13 to 16,
        /// where screen N is 11 plus N. Screens 6 to 12 resume at 30 to 36, where screen N is 24
        /// plus N; for example, MeterBridgeScreen8 is 24 plus 8, which is 32.
        /// </summary>
        [Description("Meter Bridge Screen 1")]
        MeterBridge = 11,
        [Description("Tablet Bridge")]
        TabletBridge = 12,
        [Description("Meter Bridge Screen 2")]
        MeterBridgeScreen2 = 13,
        [Description("Meter Bridge Screen 3")]
        MeterBridgeScreen3 = 14,
        [Description("Meter Bridge Screen 4")]
        MeterBridgeScreen4 = 15,
        [Description("Meter Bridge Screen 5")]
        MeterBridgeScreen5 = 16,
        [Description("Meter Bridge Controller")]
        MeterBridgeController = 17,
        [Description("Tiny Screen")]
        TinyScreen = 18,
        [Description("Automation Menu")]
        AutomationMenu = 19,
        [Description("Effects Menu")]
        EffectsMenu = 20,
        [Description("Channel View 1")]
        ChannelView1 = 21,
        [Description("Channel View 2")]
        ChannelView2 = 22,
        [Description("Setup Menu")]
        SetupMenu = 23,
        [Description("Dscope Manager")]
        DscopeManager = 24,
        [Description("App Manager")]
        AppManager = 25,
        /// <summary>
        /// The three MainMeterBridge members are labelled main, secondary and tertiary rather than
        /// by number.
        /// </summary>
        [Description("Main Meter Bridge")]
        MainMeterBridge1 = 26,
        [Description("Secondary Meter Bridge")]
        MainMeterBridge2 = 27,
        [Description("Tertiary Meter Bridge")]
        MainMeterBridge3 = 28,
        [Description("Connection Manager")]
        ConnectionManager = 29,
        [Description("Meter Bridge Screen 6")]
        MeterBridgeScreen6 = 30,
        [Description("Meter Bridge Screen 7")]
        MeterBridgeScreen7 = 31,
        [Description("Meter Bridge Screen 8")]
        MeterBridgeScreen8 = 32,
        [Description("Meter Bridge Screen 9")]
        MeterBridgeScreen9 = 33,
        [Description("Meter Bridge Screen 10")]
        MeterBridgeScreen10 = 34,
        [Description("Meter Bridge Screen 11")]
        MeterBridgeScreen11 = 35,
        [Description("Meter Bridge Screen 12")]
        MeterBridgeScreen12 = 36,
        /// <summary>
        /// ControlSurface1 to ControlSurface12 sit at 36 plus N, so ControlSurface5 is 41. The
        /// unnumbered ControlSurface at 6 is a separate member.
        /// </summary>
        [Description("Control Surface 1")]
        ControlSurface1 = 37,
        [Description("Control Surface 2")]
        ControlSurface2 = 38,
        [Description("Control Surface 3")]
        ControlSurface3 = 39,
        [Description("Control Surface 4")]
        ControlSurface4 = 40,
        [Description("Control Surface 5")]
        ControlSurface5 = 41,
        [Description("Control Surface 6")]
        ControlSurface6 = 42,
        [Description("Control Surface 7")]
        ControlSurface7 = 43,
        [Description("Control Surface 8")]
        ControlSurface8 = 44,
        [Description("Control Surface 9")]
        ControlSurface9 = 45,
        [Description("Control Surface 10")]
        ControlSurface10 = 46,
        [Description("Control Surface 11")]
        ControlSurface11 = 47,
        [Description("Control Surface 12")]
        ControlSurface12 = 48,
        /// <summary>
        /// The suffixes 128, 129 and 130 do not match the values 49, 50 and 51; these members are
        /// labelled as the main, secondary and tertiary centre surfaces.
        /// </summary>
        [Description("Main Centre Control Surface")]
        ControlSurface128 = 49,
        [Description("Secondary Centre Control Surface")]
        ControlSurface129 = 50,
        [Description("Tertiary Centre Control Surface")]
        ControlSurface130 = 51,
        [Description("Core 1")]
        Core1 = 52,
        [Description("Core 2")]
        Core2 = 53,
        [Description("Web Bridge")]
        WebBridge = 54,
        [Description("Meter Data Distributor")]
        MeterDataDistributor = 55,
        [Description("Meter Data Forwarder")]
        MeterDataForwarder = 56,
    }
}
