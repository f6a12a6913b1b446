namespace PRIRORA.DanteDotNet.Routing
{
	public static class SampleRateChangeRequestResultExtensions
	{
		/// <summary>
		/// Only an accepted change (Ok) counts as success; every other result value is an error.
		/// </summary>
		public static bool IsError(this SampleRateChangeRequestResult result)
		{
			return result != SampleRateChangeRequestResult.Ok;
		}
	}
}
