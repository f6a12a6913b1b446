/*
 * Names where a function is implemented, for the function routing table generator to report,
 * alongside AssignerControlLocation for the control's place. Unknown is 0 and the rest count up
 * implicitly: SetupMenu is 14, UseFunctionAtControlLocation is 17, ControlSurface1 is 18 and
 * ControlSurface128 is 30. These differ from the same names in AssignerControlLocation, so casting
 * by integer between the two enums does not map name to name.
 */
namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Function routing table generator may call out the location of the
    /// function implementation.
    /// </summary>
    public enum AssignerFunctionLocation : int
    {
        Unknown = 0,
        Here,
        AudioServer,
        PreviewServer,
        CurrentServer,
        FrontPanel,
        ControlSurface,
        OverviewScreen,
        SmallScreen,
        MeterBridge,
        TabletBridge,
        DscopeManager,
        ChannelView1,
        ChannelView2,
        SetupMenu,
        EffectsMenu,
        AutomationMenu,
        UseFunctionAtControlLocation,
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
