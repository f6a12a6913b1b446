namespace PRIRORA.NetworkUtils.Platform
{
	using System;

	/// <summary>
	/// Raw values with no member become InvalidOrUndefined rather than an
	/// undefined enum value.
	/// </summary>
	static class DeviceAvailabilityEx
	{
		public static DeviceAvailablity ToDeviceAvailablity(ushort val)
		{
			var da = (DeviceAvailablity)val;
			return Enum.IsDefined(typeof(DeviceAvailablity), da) ? da : DeviceAvailablity.InvalidOrUndefined;
		}
	}
}
