/*
 * Short-range variants of the basic and simple delay blocks; each supplies only its message codes,
 * output start slot and limits to its shared delay base class.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace PRIRORA.AudioEngineLib
{
	public class ShortBasicDelayProcess : BasicDelayProcess
	{
		public ShortBasicDelayProcess(ISendsToConnections connections, int num)
			: base(connections, num, "Short", 
				8300, 
				8303, 
				8306,
				8307, 
				8304, 
				8305,
				8308,
				8309,
				FixedRoutes.SHORT_BASIC_DELAY_START_SLOT)
		{
		}

		/// <summary>
		/// Caps this variant at 96000 samples of delay.
		/// </summary>
		public override uint MaxDelaySamples { get { return 96000; } }
	}

	public class ShortSimpleDelayProcess : SimpleDelayProcess
	{
		public const float MinDelayTimeMs = 1f;
		public const float MaxDelayTimeMs = 1250f;

		/// <summary>
		/// Codes run in order from 5600 to 5623 as (odd get, even set) pairs, after the full-state
		/// code 5600.
		/// </summary>
		public ShortSimpleDelayProcess(ISendsToConnections connections, int delayNum)
			:
			base(connections, delayNum,
				FixedRoutes.SHORT_SIMPLE_DELAY_START_SLOT,
				5600,
				new GetSetMessageCodes(5603, 5602),
				new GetSetMessageCodes(5605, 5604),
				new GetSetMessageCodes(5607, 5606),
				new GetSetMessageCodes(5609, 5608),
				new GetSetMessageCodes(5611, 5610),
				new GetSetMessageCodes(5613, 5612),
				new GetSetMessageCodes(5615, 5614),
				new GetSetMessageCodes(5617, 5616),
				new GetSetMessageCodes(5619, 5618),
				new GetSetMessageCodes(5621, 5620),
				new GetSetMessageCodes(5623, 5622))
		{
		}
	}
}
