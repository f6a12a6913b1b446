/*
 * Maps loudness meter enum values to integer meter indices and to DSP command codes.
 */
namespace PRIRORA.AudioEngineLib
{
	public static class LoudnessMeterExtensions
	{
		public static int ToMeterIndex(this LoudnessMeterProcess.MeteredValue meteredValue)
		{
			return (int)meteredValue;
		}

		internal static int ToDspCommand(this LoudnessMeterProcess.DspTrigger trigger)
		{
			switch (trigger)
			{
				case LoudnessMeterProcess.DspTrigger.Stop:
					return 8413;
				case LoudnessMeterProcess.DspTrigger.Start:
					return 8412;
			}

			// Reset, and any other value not matched above, ends up here.
			return 8414;
		}
	}
}
