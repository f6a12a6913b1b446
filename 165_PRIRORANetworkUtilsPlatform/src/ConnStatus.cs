/*
 * Maps the numeric connection status of a network adapter to the ConnStatus enum and to display
 * text.
 */
namespace PRIRORA.NetworkUtils.Platform
{
	/// <summary>
	///   See https://msdn.microsoft.com/en-us/library/windows/desktop/aa394216(v=vs.85).aspx.
	/// </summary>
	public enum ConnStatus : ushort
	{
		Disconnected = 0,
		Connecting = 1,
		Connected = 2,
		Disconnecting = 3,
		HardwareNotPresent = 4,
		HardwareDisabled = 5,
		HardwareMalfunction = 6,
		MediaDisconnected = 7,
		Authenticating = 8,
		AuthenticationSucceeded = 9,
		AuthenticationFailed = 10,
		InvalidAddress = 11,
		CredentialsRequired = 12,
		OtherUnknown = 65535, // uint16.MaxValue
	}

	public static class ConnStatusEx
	{
		/// <summary>
		/// Codes 0 to 12 are cast directly. Anything larger, such as 13 or the 65535 returned when
		/// no WMI row exists, becomes OtherUnknown, so the result is always a named member.
		/// </summary>
		public static ConnStatus GetConnStatus(this ushort uint16StatusCode)
		{
			const uint k_maxStatus = (ushort)ConnStatus.CredentialsRequired;
			return uint16StatusCode <= k_maxStatus ? (ConnStatus)uint16StatusCode : ConnStatus.OtherUnknown;
		}

		public static string GetUserDescription(this ConnStatus status)
		{
			// OtherUnknown shares the default branch, so a value cast in from outside the named
			// members, for example (ConnStatus)20, still gets text.
			switch (status)
			{
				case ConnStatus.Disconnected:
					return "Disconnected";
				case ConnStatus.Connecting:
					return "Connecting";
				case ConnStatus.Connected:
					return "Connected";
				case ConnStatus.Disconnecting:
					return "Disconnecting";
				case ConnStatus.HardwareNotPresent:
					return "Hardware Not Present";
				case ConnStatus.HardwareDisabled:
					return "Hardware Disabled";
				case ConnStatus.HardwareMalfunction:
					return "Hardware Malfunction";
				case ConnStatus.MediaDisconnected:
					return "Media Disconnected";
				case ConnStatus.Authenticating:
					return "Authenticating";
				case ConnStatus.AuthenticationSucceeded:
					return "Authentication Succeeded";
				case ConnStatus.AuthenticationFailed:
					return "Authentication Failed";
				case ConnStatus.InvalidAddress:
					return "Invalid Address";
				case ConnStatus.CredentialsRequired:
					return "Credentials Required";
				case ConnStatus.OtherUnknown:
				default:
					return "Other or Unknown";
			}
		}
	}
}
