namespace PRIRORA.NetworkTypes.Oracle
{
    /// <summary>
    /// Rack regular 0 is the centre section and channel racks start at 1; with 24 channels per
    /// rack, channel rack regular n covers channels (n-1)*24 to n*24-1, so regular 2 covers 24 to
    /// 47.
    /// </summary>
    public static class OracleRackConstants
    {
        public const int ChannelsPerRack = 24;

        public const int CentreSectionRackRegular = 0;
        public const int FirstChannelRackRegular = CentreSectionRackRegular + 1;

        /// <summary>
        /// Each rack has 12 "cards", typically the Channel Strip(s) there will be.
        /// One channel can be made up of up to two "channels" the electrical term, and they can
        /// be two-way, i.e. provide "left" and "right" inputs.
        /// However, typically these two channels are used for discontiguous controls.
        /// </summary>
        public const int ChannelCardsPerRack = 12;
        
        /// <summary>
        /// The centre rack count is 5 + 2 + 1 = 8.
        /// </summary>
        public const int CardsPerCentreRack = 8; // 5 backplane cards + 2 plug-in patch cards + Ethernet card
        /// <summary>
        /// The channel rack count comes from the channel cards plus the backplane, 12 + 1 = 13, and
        /// not from the centre count.
        /// </summary>
        public const int CardsPerChannelRack = 13; // Above + Channel rack back plane card
    }
}
