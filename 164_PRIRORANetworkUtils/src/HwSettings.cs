/*
 * Mutable snapshot of an adapter's hardware state: enabled flag, error codes, connection status,
 * identifiers and status text. The copy constructor copies every settable property, and Equals
 * compares all eleven of them, so two snapshots are equal only when every field matches.
 * GetHashCode draws on two of those fields, which keeps it consistent with Equals. ToString lists
 * each property on its own line for tracing.
 */
using System.Text;

namespace PRIRORA.NetworkUtils
{
    public class HwSettings
    {
        public bool Enabled { get; set; }
        public uint LastErrorCode { get; set; }
        public ConfigManagerErrorCode ConfigManagerErrCode { get; set; }
        public ConnStatus MediaConnectionStatus { get; set; }
        /// <summary>
        /// Derived, not stored: true only for Connected, so Connecting or Authenticating read as
        /// false.
        /// </summary>
        public bool BoolMediaConnectionStatus => MediaConnectionStatus == ConnStatus.Connected;

        public string MacAddress { get; set; }
        public string NetConnectionId { get; set; }
        public string Description { get; set; }
        public string PnpDeviceId { get; set; }
        public string ErrorDescription { get; set; }
        public DeviceAvailablity Availability { get; set; }
        public string DeviceStatusStr { get; set; }

        /// <summary>
        /// Defaults use empty strings rather than null, which GetHashCode relies on because it
        /// calls GetHashCode on PnpDeviceId and Description.
        /// </summary>
        public HwSettings()
        {
            Enabled = false;
            LastErrorCode = 0;
            ConfigManagerErrCode = ConfigManagerErrorCode.Unset;
            MediaConnectionStatus = ConnStatus.OtherUnknown;
            MacAddress = "";
            NetConnectionId = "";
            Description = "";
            PnpDeviceId = "";
            ErrorDescription = "";
            Availability = DeviceAvailablity.NotSet;
            DeviceStatusStr = "";
        }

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

        /// <summary>
        /// Returns false for null and for any object whose runtime type differs, so a subclass
        /// instance never equals a base instance. Strings are compared by value through
        /// object.Equals.
        /// </summary>
        public bool Equals(HwSettings other)
        {
            if (other == null)
                return false;

            if (other.GetType() != GetType())
                return false;

            if (!(Equals(Enabled, other.Enabled)
                  && Equals(LastErrorCode, other.LastErrorCode)
                  && Equals(ConfigManagerErrCode, other.ConfigManagerErrCode)
                  && Equals(MediaConnectionStatus, other.MediaConnectionStatus)
                  && Equals(MacAddress, other.MacAddress)
                  && Equals(NetConnectionId, other.NetConnectionId)
                  && Equals(Description, other.Description)
                  && Equals(PnpDeviceId, other.PnpDeviceId)
                  && Equals(ErrorDescription, other.ErrorDescription)
                  && Equals(Availability, other.Availability)
                  && Equals(DeviceStatusStr, other.DeviceStatusStr)))
            {
                return false;
            }
            return true;
        }

        public override bool Equals(object other)
        {
            // A reference check comes first. Otherwise, a non-HwSettings argument becomes null
            // through "as" and yields false.
            if (other == this)
                return true;
            return Equals(other as HwSettings);
        }

        /// <summary>
        /// Uses only PnpDeviceId and Description, which Equals also compares, so equal objects
        /// always hash alike. The result is PnpDeviceId's hash times 18 plus Description's hash.
        /// </summary>
        public override int GetHashCode()
        {
            var primary = PnpDeviceId.GetHashCode();
            return primary + primary*17 + Description.GetHashCode();
        }

        /// <summary>
        /// Each property goes on its own line, and the text properties are quoted so an empty value
        /// still shows as "".
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder();
            str.AppendFormat("\nEnabled: {0}\n\r", Enabled);
            str.AppendFormat("LastErrorCode: {0}\n\r", LastErrorCode);
            str.AppendFormat("ConfigManagerErrCode: {0}\n\r", ConfigManagerErrCode);
            str.AppendFormat("MediaConnectionStatus: {0}\n\r", MediaConnectionStatus);
            str.AppendFormat("MacAddress: {0}\n\r", MacAddress);
            str.AppendFormat("NetConnectionId: \"{0}\"\n\r", NetConnectionId);
            str.AppendFormat("Description: \"{0}\"\n\r", Description);
            str.AppendFormat("PnpDeviceId: \"{0}\"\n\r", PnpDeviceId);
            str.AppendFormat("ErrorDescription: \"{0}\"\n\r", ErrorDescription);
            str.AppendFormat("Availability: {0}\n\r", Availability);
            str.AppendFormat("DeviceStatusStr: \"{0}\"\n\r", DeviceStatusStr);
            return str.ToString();
        }
    }
}
