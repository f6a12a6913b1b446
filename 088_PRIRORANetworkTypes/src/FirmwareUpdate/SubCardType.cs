namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    public enum SubCardType : ushort
    {
        // No sub-card in this card
        NOT_SUB_CARD = 0x0,
        /// <summary>
        /// Zero marks firmware that is not on a sub-card.
        /// </summary>
        A202_HIGHPASS_FILTER = 0x1,
        A202_DYNAMICS = 0x2,
    }
}
