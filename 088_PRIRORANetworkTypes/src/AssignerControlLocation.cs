/*
 * Names the places in the application where a control can sit, for the function routing table
 * generator to report. Unknown is 0 and the rest count up implicitly, so ControlSurface1 is 11,
 * ControlSurface12 is 22 and ControlSurface128 is 23, not 128. Inserting a member renumbers every
 * later one.
 */
namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Function routing table generator may call out the location of the
    /// control within the application.
    /// </summary>
    public enum AssignerControlLocation : int
    {
        Unknown = 0,
        Here,
        AudioServer,
        FrontPanel,
        OverviewScreen,
        ControlSurface,
        ChannelView1,
        ChannelView2,
        SetupMenu,
        /// <summary>
        /// AutomationMenu (9) comes before EffectsMenu (10) here, while AssignerFunctionLocation
        /// lists them the other way round, so members with the same name in the two enums do not
        /// share integer values.
        /// </summary>
        AutomationMenu,
        EffectsMenu,
        ControlSurface1,
        ControlSurface2,
        ControlSurface3,
        ControlSurface4,
        ControlSurface5,
        ControlSurface6,
        ControlSurface7,
        ControlSurface8,
        ControlSurface9,
        ControlSurface10,
        ControlSurface11,
        ControlSurface12,
        ControlSurface128,
        ControlSurface129,
        ControlSurface130,
        FindMeterBridge,
        MainMeterBridgeScreen1,
        MainMeterBridgeScreen2,
        MainMeterBridgeScreen3,
        MeterBridgeScreen1,
        MeterBridgeScreen2,
        MeterBridgeScreen3,
        MeterBridgeScreen4,
        MeterBridgeScreen5,
        MeterBridgeScreen6,
        MeterBridgeScreen7,
        MeterBridgeScreen8,
        MeterBridgeScreen9,
        MeterBridgeScreen10,
        MeterBridgeScreen11,
        MeterBridgeScreen12,
        ConnectionManager,
        Core1,
        Core2,
        WebBridge
    }
}
