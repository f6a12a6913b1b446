/*
 * Holds compile-time values for four receiver models: a title, a default device name, and input
 * and output audio channel counts for each. The D models have two inputs and the Q models four.
 */
namespace PRIRORA.RenveliaWirelessStagebox
{
    public class Constants
    {
        /// <summary>
        /// Being const, these values are copied into each assembly that reads them, so changing one
        /// needs those callers rebuilt.
        /// </summary>
        public const string AD4D_Title                   = "AD4D";
        public const string AD4D_DefaultName             = "Renvelia-AD4D";
        public const ushort AD4D_AudioChannelInputCount  = 2;
        public const ushort AD4D_AudioChannelOutputCount = 1;

        public const string AD4Q_Title                   = "AD4Q";
        public const string AD4Q_DefaultName             = "Renvelia-AD4Q";
        public const ushort AD4Q_AudioChannelInputCount  = 4;
        public const ushort AD4Q_AudioChannelOutputCount = 1;

        public const string ULXD4D_Title                   = "ULXD4D";
        public const string ULXD4D_DefaultName             = "Renvelia-ULXD4D";
        public const ushort ULXD4D_AudioChannelInputCount  = 2;
        /// <summary>
        /// The ULXD models report no output channels, while the AD models report one.
        /// </summary>
        public const ushort ULXD4D_AudioChannelOutputCount = 0;

        public const string ULXD4Q_Title                   = "ULXD4Q";
        public const string ULXD4Q_DefaultName             = "Renvelia-ULXD4Q";
        public const ushort ULXD4Q_AudioChannelInputCount  = 4;
        public const ushort ULXD4Q_AudioChannelOutputCount = 0;
    }
}
