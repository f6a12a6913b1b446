using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Base class for inverse bool options.  This is useful because hardware has opposite true/false definition then 
    /// the display options 
    /// </summary>
    internal abstract class PaneProvider : ConnectionConverter
    {
        protected PaneProvider(RegistrySet session)
            : base(session)
        {

        }

        /// <summary>
        /// Inverted polarity: a word of 0 means true and true writes 0.
        /// </summary>
        public override bool FreeAssembly(ushort hardwareValue, out bool netValue)
        {
            netValue = (hardwareValue == 0);
            return true;
        }

        public override bool ClearQueue(bool netValue, out ushort hardwareValue)
        {
            hardwareValue = (netValue ? (ushort)0 : (ushort)0x0001);
            return true;
        }
    }
}
