/*
 * Builds the M-EQ24s block from its base with count 24, codes from 6500, then runs Init.
 */
namespace PRIRORA.AudioEngineLib
{
	public sealed class MEq24Process : CrossfadingEqWithGainFxProcess
	{
		public MEq24Process( ISendsToConnections connections, int num )
		  : base( connections, num, 24, FixedRoutes.M_EQ_24_START_SLOT, 6500, 6503, 6505, 6504, 6507, 6506, 6509, 6508, "M-EQ24s" )
		{
			Init();
		}
	}
}
