/*
 * Card identifiers stored as ushort, with the same names and values as the matching FirmwareType
 * members. The legacy block from 0x02 to 0x0F skips 0x01, 0x07 and 0x0D.
 */
namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate.RackCardsInformation
{
    public enum CardType : ushort
    {
        UnknownCard = 0x00,

        // Legacy centre cards below
        ChannelStrip202 = 0x02,
        DynamicsMezzanine203 = 0x03,
        LowpassFilterMezzanine204 = 0x04,
        PSU205 = 0x05,
        RackEthernetCard206 = 0x06,
        NewPSU208 = 0x08,
        AuxAndTrackBusses209 = 0x09,
        ChannelRackBackplane210 = 0x0a,
        ChannelRackMicXLR211 = 0x0b,
        StereoReturns212 = 0x0c,
        ControlRoomMonitors214 = 0x0e,
        MainMixBusses215 = 0x0f,//end legacy centre cards

        /// <summary>
        /// Error uses the largest ushort value, 0xFFFF, well clear of the card codes.
        /// </summary>
        Error = 0xFFFF
    }
}
