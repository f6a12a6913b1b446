/*
 * Configures a delay block with tap count 6, its start slot and base code 3000. It then passes
 * twelve code pairs, each an odd code followed by the even code one below it, running from
 * 3003/3002 to 3025/3024.
 */
namespace PRIRORA.AudioEngineLib
{
	public class Multi6TapDelayProcess : MultiTapDelayProcess
	{
		public Multi6TapDelayProcess( ISendsToConnections connections, int delayNum )
		  : base( connections, delayNum, 6,
		  FixedRoutes.MULTI_6_TAP_DELAY_START_SLOT, 3000,
		  new GetSetMessageCodes( 3003, 3002 ),
		  new GetSetMessageCodes( 3005, 3004 ),
		  new GetSetMessageCodes( 3007, 3006 ),
		  new GetSetMessageCodes( 3009, 3008 ),
		  new GetSetMessageCodes( 3011, 3010 ),
		  new GetSetMessageCodes( 3013, 3012 ),
		  new GetSetMessageCodes( 3015, 3014 ),
		  new GetSetMessageCodes( 3017, 3016 ),
		  new GetSetMessageCodes( 3019, 3018 ),
		  new GetSetMessageCodes( 3021, 3020 ),
		  new GetSetMessageCodes( 3023, 3022 ),
		  new GetSetMessageCodes( 3025, 3024 ) )
		{ }
	}
}
