using System.ComponentModel;
using System.Reflection;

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

		/// <summary>
		/// The result's message: its Description text, or its name when it has none.
		/// </summary>
		public static string ToDescription(this SampleRateChangeRequestResult result)
		{
			var attribute = typeof(SampleRateChangeRequestResult).GetField(result.ToString())?.GetCustomAttribute<DescriptionAttribute>(false);
			return attribute != null ? attribute.Description : result.ToString();
		}
	}
}
