namespace PRIRORA.DanteDotNet.Browsing
{
	/// <summary>
	/// Describes the network status of a Dante device.
	/// </summary>
	public enum DeviceNetworkStatus
	{
		/// <summary>
		/// Zero is the default for an unset field, so an uninitialised status reads as Unknown.
		/// </summary>
		Unknown = 0,
		Offline = 1,
		Online = 2
	}
}
