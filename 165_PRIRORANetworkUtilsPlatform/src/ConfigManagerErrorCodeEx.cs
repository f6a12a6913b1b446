namespace PRIRORA.NetworkUtils.Platform
{
	using System;

	/// <summary>
	/// Maps a raw WMI uint to the enum.
	/// </summary>
	internal static class ConfigManagerErrorCodeEx
	{
		public static ConfigManagerErrorCode ToConfigManagerErrorCode(uint val)
		{
			// Values with no member become UnknownWmiValue. A value above int.MaxValue wraps to a
			// negative number and will also land there unless it matches a member.
			var code = (ConfigManagerErrorCode)val;
			return Enum.IsDefined(typeof(ConfigManagerErrorCode), code) ? code : ConfigManagerErrorCode.UnknownWmiValue;
		}
	}
}
