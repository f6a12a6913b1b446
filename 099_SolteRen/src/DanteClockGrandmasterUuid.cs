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
        public static DanteClockGrandmasterUuid Empty = new DanteClockGrandmasterUuid(new byte[6]);

        /// <summary>
        /// Creates an instances of a Dante Clock grandmaster.
        /// </summary>
        private DanteClockGrandmasterUuid(byte[] bytes)
            : base(bytes)
        {
        }

        internal unsafe DanteClockGrandmasterUuid(dante_clock_grandmaster_uuid_t uuid)
            : base(uuid.data, 6)
        {
        }
    }
}
