/*
 * Configures a delay block with tap count 4, its start slot and base code 5400. It then passes
 * twelve code pairs, each an odd code followed by the even code one below it, running from
 * 5403/5402 to 5425/5424.
 */
namespace PRIRORA.AudioEngineLib
{
	public class Multi4TapDelayProcess : MultiTapDelayProcess
	{
		public Multi4TapDelayProcess( ISendsToConnections connections, int delayNum )
		  : base( connections, delayNum, 4,
		  FixedRoutes.MULTI_4_TAP_DELAY_START_SLOT, 5400,
		  new GetSetMessageCodes( 5403, 5402 ),
		  new GetSetMessageCodes( 5405, 5404 ),
		  new GetSetMessageCodes( 5407, 5406 ),
		  new GetSetMessageCodes( 5409, 5408 ),
		  new GetSetMessageCodes( 5411, 5410 ),
		  new GetSetMessageCodes( 5413, 5412 ),
		  new GetSetMessageCodes( 5415, 5414 ),
		  new GetSetMessageCodes( 5417, 5416 ),
		  new GetSetMessageCodes( 5419, 5418 ),
		  new GetSetMessageCodes( 5421, 5420 ),
		  new GetSetMessageCodes( 5423, 5422 ),
		  new GetSetMessageCodes( 5425, 5424 ) )
		{ }
	}
}
