/*
 * Copies an ITimecodePort's uid, name and current source into a new TimecodeSource, one on each
 * call.
 */
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.TalbeVik.TimecodeLib
{
	public static class TimecodePortExtensions
	{
		public static TimecodeSource BuildTimecodeSource( this ITimecodePort timecodePort )
		{
			return new TimecodeSource( timecodePort.TimecodePortUid, timecodePort.TimecodePortName, timecodePort.CurrentSource );
		}
	}
}
