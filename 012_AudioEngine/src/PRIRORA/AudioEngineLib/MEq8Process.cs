/*
 * Builds the M-EQ8s block from its base with count 8, codes from 6300, then runs Init.
 */
namespace PRIRORA.AudioEngineLib
{
	public sealed class MEq8Process : CrossfadingEqWithGainFxProcess
	{
		public MEq8Process( ISendsToConnections connections, int num )
		  : base( connections, num, 8, FixedRoutes.M_EQ_8_START_SLOT, 6300, 6303, 6305, 6304, 6307, 6306, 6309, 6308, "M-EQ8s" )
		{
			Init();
		}
	}
}
