/*
 * Defines meter bridge modes numbered implicitly from FullMeters = 0.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    public enum MainMeterBridgeMode
    {
        FullMeters,

        /// <summary>
        /// The nine detail modes take values 1 to 9, and MessageCentreMode follows at 10.
        /// </summary>
        MainBusesDetailMode,
        BusPlusDetailMode,
        AuxesDetailMode,
        StereoReturnsDetailMode,
        TrackBusesDetailMode,
        ControlRoomMonitorsDetailMode,
        StudioFoldbackDetailMode,
        VcaDetailMode,
        PLinkDetailMode,
        MessageCentreMode
    }
}
