namespace PRIRORA.DanteDotNet.Routing
{
	public static class SampleRateChangeRequestResultExtensions
	{
		/// <summary>
		/// Only a matched sample rate counts as success; every other result value is an error.
		/// </summary>
		public static bool IsError(this SampleRateChangeRequestResult result)
		{
			return result != SampleRateChangeRequestResult.MatchedSampleRate;
		}
	}
}
