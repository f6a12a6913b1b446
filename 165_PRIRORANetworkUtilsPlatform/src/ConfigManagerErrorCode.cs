namespace PRIRORA.NetworkUtils.Platform
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	///   Corresponds to the CCopnfigManagerErrorCode enum and the WMI ConfigManagerErrorCode values.
	///   See https://msdn.microsoft.com/en-us/library/aa394353(v=vs.85).aspx.
	/// </summary>
	[Serializable]
	public enum ConfigManagerErrorCode
	{
		/// <summary>
		///   The device does not have a problem.
		/// </summary>
		DeviceDoesNotHaveAProblem = 0,

		/// <summary>
		///   The device is not configured correctly.
		/// </summary>
		DeviceIsNotConfiguredCorrectly = 1,

		/// <summary>
		///   Windows cannot load the driver for this device.
		/// </summary>
		WindowsCannotLoadTheDriverForThisDevice = 2,

		/// <summary>
		///   The driver for this device might be corrupted or missing.
		/// </summary>
		DriverForDeviceMightBeCorruptedOrMissing = 3,

		/// <summary>
		///   The device is not working properly. One of its drivers might or registry might be corrupt. You should reinstall the device.
		/// </summary>
		[EnumMember(Value = "Not Working Properly")]
		DeviceIsNotWorkingProperly = 10,

		/// <summary>
		///   The device cannot start.
		/// </summary>
		DeviceCannotStart = 10,

		/// <summary>
		///   The device cannot find enough free resources that it can use.
		/// </summary>
		DeviceCannotFindEnoughResources = 12,

		/// <summary>
		///   The device is configured with incorrect resources.
		/// </summary>
		DeviceIsConfiguredWithIncorrectResources = 16,

		/// <summary>
		///   The device is disabled. The device is disabled in the firmware device.
		/// </summary>
		DeviceIsDisabled = 22,

		/// <summary>
		///   The driver for this device is signed incorrectly.
		/// </summary>
		[EnumMember(Value = "Not Signed Correctly")]
		DriverForThisDeviceIsSignedIncorrectly = 52,

		/// <summary>
		///   The driver for this device is blocked from starting.
		/// </summary>
		DriverIsBlockedFromStarting = 32,

		/// <summary>
		///   Windows needs more information that you provide when you reinstall the device.
		/// </summary>
		WindowsNeedsMoreInfoThatYouProvideWhenRedetectDevice = 21,

		/// <summary>
		///   A non-WMI value from the ConfigManagerErrorCode enum.
		/// </summary>
		[EnumMember(EmitDefaultValue = false)] InvalidOrError = int.MaxValue,

		/// <summary>
		///   Errorcode as reported by the network adapter WMI interface, but we don't know
		///   what the value means.
		/// </summary>
		[EnumMember(EmitDefaultValue = false)] UnknownWmiValue = int.MinValue,

		/// <summary>
		///   Means that the value was not set by the network adapter WMI interface.
		/// </summary>
		[EnumMember(EmitDefaultValue = false)] Unset = int.MinValue + 1,
	}
}
