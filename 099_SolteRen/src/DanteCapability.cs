/*
 * Capability identifiers numbered 0 to 28 with no gaps, followed by Count.
 */
namespace SolteRen
{
    public enum DanteCapability
    {
        /// <summary>
        /// Values are explicit, so moving a line does not change its number, but editing a number
        /// does, and any stored or compared number would then name a different capability.
        /// </summary>
        Name                                = 0,
        InterfaceRedundancy                 = 1,
        SwitchVLAN                          = 2,
        PreferredMasterClock                = 3,
        ExternalWordClock                   = 4,
        SampleRatePullUp                    = 5,
        SampleRate                          = 6,
        Encoding                            = 7,
        DeviceLatency                       = 8,
        HARemoteBridgeMode                  = 9,
        InterfaceIPv4Addresses              = 10,
        TxChannelLabels                     = 11,
        TxFlow                              = 12,
        RxChannelNames                      = 13,
        RxChannelSubscriptions              = 14,
        Rensavia67Interoperability               = 15,
        DeviceUpgrade                       = 16,
        ClockUnicastDelayRequests           = 17,
        ClearConfig                         = 18,
        InterfaceClearErrorCounter          = 19,
        PdkBaseboardConfig                  = 20,
        InterfaceLinkLocal                  = 21,
        IgmpVersion                         = 22,
        SerialPortConfig                    = 23,
        AudioRxErrorThreshold               = 24,
        GpioConfig                          = 25,
        Reboot                              = 26,
        DeviceCodec                         = 27,
        Enrol                               = 28,

        /// <summary>
        /// Count takes the next implicit value, 29, which equals the number of capabilities above
        /// it because they run from 0 with no gaps; a new capability must go above Count and take
        /// 29 for this to stay true.
        /// </summary>
        Count
    }
}
