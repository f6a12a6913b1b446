/*
 * Firmware kinds stored as ushort, each labelled by both a ShortDescription from the utils library
 * and a System.ComponentModel Description. The members from 0x02 to 0x0F have the same names and
 * numbers as in CardType, so those members convert between the two enums by value. None and
 * UnknownCard share 0 under different names, Error is 0xFFFF in both, and the golden image has no
 * CardType counterpart.
 */
using PRIRORA.UtilsLib;
using System.ComponentModel;

namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate
{
    public enum FirmwareType : ushort
    {
        [ShortDescription("No firmware")]
        [Description("No firmware")]
        None = 0,

        /// <summary>
        /// From here to MainMixBusses215, each value is the last two digits of the A-number in the
        /// label: A202 is 0x2, A208 is 8 and A215 is 15.
        /// </summary>
        [ShortDescription("A202 Firmware")]
        [Description("A202 Channel strip")]
        ChannelStrip202 = 0x2,

        [ShortDescription("A203 Firmware")]
        [Description("A203 Dynamics mezzanine")]
        DynamicsMezzanine203 = 0x3,

        [ShortDescription("A204 Firmware")]
        [Description("A204 Lowpass filter mezzanine")]
        LowpassFilterMezzanine204 = 0x4,

        [ShortDescription("A205 Firmware")]
        [Description("A205 PSU")]
        PSU205 = 0x5,

        [ShortDescription("A206 Firmware")]
        [Description("A206 Rack ethernet")]
        RackEthernetCard206 = 0x6,

        /// <summary>
        /// The notation switches from hex to decimal here without any change in meaning; 7 and 13
        /// have no member.
        /// </summary>
        [ShortDescription("A208 Firmware")]
        [Description("A208 PSU")]
        NewPSU208 = 8,

        [ShortDescription("A209 Firmware")]
        [Description("A209 Aux and track busses")]
        AuxAndTrackBusses209 = 9,

        [ShortDescription("A210 Firmware")]
        [Description("A210 Channel rack backplane")]
        ChannelRackBackplane210 = 10,

        [ShortDescription("A211 Firmware")]
        [Description("A211 Channel rack mix XLR")]
        ChannelRackMicXLR211 = 11,

        [ShortDescription("A212 Firmware")]
        [Description("A212 Stereo returns")]
        StereoReturns212 = 12,

        [ShortDescription("A214 Firmware")]
        [Description("A214 Control room monitor")]
        ControlRoomMonitors214 = 14,

        [ShortDescription("A215 Firmware")]
        [Description("A215 Main mix bus")]
        MainMixBusses215 = 15,

        /// <summary>
        /// 0xFF06 places 0xFF in the high byte above 0x06, so its low byte equals
        /// RackEthernetCard206's value.
        /// </summary>
        [ShortDescription("A206 Golden Image")]
        [Description("A206 Rack ethernet golden image")]
        RackEthernetCard206GoldenImage = 0xFF06,

        /// <summary>
        /// 0xFFFF is the largest ushort value, 65535, so it cannot clash with any of the smaller
        /// codes above.
        /// </summary>
        [ShortDescription("Error")]
        [Description("Error reading firmware")]
        Error = 0xFFFF
    }
}
