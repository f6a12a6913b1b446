/*
 * Holds a snapshot of a network adapter's hardware state as read from WMI. It serializes as a data
 * contract, compares by value over its stored fields and prints as a multi-line text dump.
 */
namespace PRIRORA.NetworkUtils.Platform
{
	using System.Runtime.Serialization;
	using System.Text;

	[DataContract]
	public class HwSettings
	{
		/// <summary>
		/// Defaults are sentinels (Unset, OtherUnknown, NotSet, empty strings), so an object never
		/// filled from WMI can be told apart from real readings, and every string starts non-null.
		/// </summary>
		public HwSettings()
		{
			Enabled = false;
			LastErrorCode = 0;
			ConfigManagerErrCode = ConfigManagerErrorCode.Unset;
			MediaConnectionStatus = ConnStatus.OtherUnknown;
			MacAddress = string.Empty;
			NetConnectionId = string.Empty;
			Description = string.Empty;
			PnpDeviceId = string.Empty;
			ErrorDescription = string.Empty;
			Availability = DeviceAvailablity.NotSet;
			DeviceStatusStr = string.Empty;
		}

		/// <summary>
		/// Copies each of the eleven stored properties; strings are immutable, so the copy is
		/// independent of other.
		/// </summary>
		public HwSettings(HwSettings other)
		{
			Enabled = other.Enabled;
			LastErrorCode = other.LastErrorCode;
			ConfigManagerErrCode = other.ConfigManagerErrCode;
			MediaConnectionStatus = other.MediaConnectionStatus;
			MacAddress = other.MacAddress;
			NetConnectionId = other.NetConnectionId;
			Description = other.Description;
			PnpDeviceId = other.PnpDeviceId;
			ErrorDescription = other.ErrorDescription;
			Availability = other.Availability;
			DeviceStatusStr = other.DeviceStatusStr;
		}

		[DataMember]
		public bool Enabled { get; set; }

		[DataMember]
		public uint LastErrorCode { get; set; }

		[DataMember]
		public ConfigManagerErrorCode ConfigManagerErrCode { get; set; }

		[DataMember]
		public ConnStatus MediaConnectionStatus { get; set; }

		/// <summary>
		/// Derived from MediaConnectionStatus and excluded from serialization; only Connected
		/// counts as true.
		/// </summary>
		[IgnoreDataMember]
		public bool BoolMediaConnectionStatus => MediaConnectionStatus == ConnStatus.Connected;

		[DataMember]
		public string MacAddress { get; set; }

		[DataMember]
		public string NetConnectionId { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string PnpDeviceId { get; set; }

		[DataMember]
		public string ErrorDescription { get; set; }

		[DataMember]
		public DeviceAvailablity Availability { get; set; }

		[DataMember]
		public string DeviceStatusStr { get; set; }

		public bool Equals(HwSettings other)
		{
			if (other == null) return false;
			// Requires an exact type match, so a subclass instance never equals a base instance
			// even with the same values.
			if (other.GetType() != GetType()) return false;
			return Enabled == other.Enabled && LastErrorCode == other.LastErrorCode && ConfigManagerErrCode == other.ConfigManagerErrCode && MediaConnectionStatus == other.MediaConnectionStatus && string.Equals(MacAddress, other.MacAddress) && string.Equals(NetConnectionId, other.NetConnectionId) && string.Equals(Description, other.Description) && string.Equals(PnpDeviceId, other.PnpDeviceId) && string.Equals(ErrorDescription, other.ErrorDescription) && Availability == other.Availability && string.Equals(DeviceStatusStr, other.DeviceStatusStr);
		}

		public override bool Equals(object other)
		{
			if (ReferenceEquals(other, this)) return true;
			return Equals(other as HwSettings);
		}

		public override int GetHashCode()
		{
			// Uses only PnpDeviceId and Description, both compared in Equals, so equal objects
			// hash alike. The value is the PnpDeviceId hash times 18 plus the Description hash,
			// wrapping on overflow in the default unchecked context. Both strings must be
			// non-null, as the constructors leave them.
			var hashCode = PnpDeviceId.GetHashCode();
			return hashCode + (hashCode * 17) + Description.GetHashCode();
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			// The first line begins with \n and every line ends with \n\r; string values are
			// quoted so that empty ones stay visible.
			sb.AppendFormat("\nEnabled: {0}\n\r", Enabled);
			sb.AppendFormat("LastErrorCode: {0}\n\r", LastErrorCode);
			sb.AppendFormat("ConfigManagerErrCode: {0}\n\r", ConfigManagerErrCode);
			sb.AppendFormat("MediaConnectionStatus: {0}\n\r", MediaConnectionStatus);
			sb.AppendFormat("MacAddress: {0}\n\r", MacAddress);
			sb.AppendFormat("NetConnectionId: \"{0}\"\n\r", NetConnectionId);
			sb.AppendFormat("Description: \"{0}\"\n\r", Description);
			sb.AppendFormat("PnpDeviceId: \"{0}\"\n\r", PnpDeviceId);
			sb.AppendFormat("ErrorDescription: \"{0}\"\n\r", ErrorDescription);
			sb.AppendFormat("Availability: {0}\n\r", Availability);
			sb.AppendFormat("DeviceStatusStr: \"{0}\"\n\r", DeviceStatusStr);
			return sb.ToString();
		}
	}
}
