/*
 * Byte-array identifier for a clock grandmaster. Sdp.SessionData falls back to Empty when no clock
 * reference is given.
 */
namespace SolteRen
{
	public class DanteClockGrandmasterUuid : ByteArrayId
	{
		public new static DanteClockGrandmasterUuid Empty;

		private DanteClockGrandmasterUuid(byte[] bytes) : base(bytes)
        {}
	}
}
