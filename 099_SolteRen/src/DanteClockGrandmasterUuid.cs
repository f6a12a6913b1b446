using System.Runtime;

namespace SolteRen
{
    /// <summary>
    /// A Dante Clock grandmaster Universally Unique Identifier (UUID).
    /// </summary>
    public class DanteClockGrandmasterUuid : ByteArrayId
    {
        /// <summary>
        /// Invalid Dante Clock grandmaster UUID.
        /// </summary>
        public static DanteClockGrandmasterUuid Empty;

        /// <summary>
        /// Creates an instances of a Dante Clock grandmaster.
        /// </summary>
        private DanteClockGrandmasterUuid(byte[] bytes)
            : base(bytes)
        {
        }
    }
}
