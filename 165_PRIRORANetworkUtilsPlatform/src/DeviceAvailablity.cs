namespace PRIRORA.NetworkUtils.Platform
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Corresponds to the DeviceAvailability in the Win32_NetworkAdapter WMI class.
	/// </summary>
	[Serializable]
	public enum DeviceAvailablity : ushort
	{
		/// <summary>
		/// 2 has no member, so ToDeviceAvailablity maps a raw 2 to InvalidOrUndefined.
		/// </summary>
		Other = 1,
		[EnumMember(Value = "Running/Full Power")]
		RunningOrFullPower = 3,
		[EnumMember(Value = "Warning")]
		Warning = 4,
		[EnumMember(Value = "In Test")]
		InTest = 5,
		[EnumMember(Value = "Not Applicable")]
		NotApplicable = 6,
		[EnumMember(Value = "Power Off")]
		PowerOff = 7,
		[EnumMember(Value = "Off Line")]
		OffLine = 8,
		[EnumMember(Value = "Off Duty")]
		OffDuty = 9,
		[EnumMember(Value = "Degraded")]
		Degraded = 10,
		[EnumMember(Value = "Not Installed")]
		NotInstalled = 11,
		[EnumMember(Value = "Install Error")]
		InstalError = 12,
		[EnumMember(Value = "Power Save - Unknown")]
		PowerSaveUnknown = 13,
		[EnumMember(Value = "Power Save - Low Power Mode")]
		PowerSaveLowPowerMode = 14,
		[EnumMember(Value = "Power Save - Standby")]
		PowerSaveStandby = 15,
		[EnumMember(Value = "Power Cycle")]
		PowerCycle = 16,
		[EnumMember(Value = "Power Save - Warning")]
		PowerSaveWarning = 17,
		[EnumMember(Value = "Paused")]
		Paused = 18,
		[EnumMember(Value = "Not Ready")]
		NotReady = 19,
		[EnumMember(Value = "Not Configured")]
		NotConfigured = 20,
		[EnumMember(Value = "Quiesced")]
		Quiesced = 21,

		/// <summary>
		/// A value that means the device is not valid, or there was an error getting the WMI value.
		/// </summary>
		[EnumMember(EmitDefaultValue = false)] InvalidOrUndefined = ushort.MaxValue,

		/// <summary>
		/// Means the value was not set by the WMI network adapter interface.
		/// </summary>
		[EnumMember(EmitDefaultValue = false)] NotSet = ushort.MaxValue - 1,
	}
}
