/*
 * Extensions that turn a raw ushort status code into ConnStatus, and a ConnStatus into display
 * text.
 */
namespace PRIRORA.NetworkUtils
{
    public static class ConnStatusEx
    {
        /// <summary>
        /// Codes 0 to 12 are cast straight to ConnStatus without a defined-value check; 13 and
        /// above become OtherUnknown. For example, 12 stays 12 but 40 becomes OtherUnknown.
        /// </summary>
        public static ConnStatus GetConnStatus(this ushort uint16StatusCode)
        {
            const ushort maxStatusCode = 12;
            return uint16StatusCode <= maxStatusCode ? (ConnStatus)uint16StatusCode : ConnStatus.OtherUnknown;
        }

        /// <summary>
        /// Gives the text shown to users. OtherUnknown and any value without its own case share the
        /// text "Other or Unknown", so an unexpected value never yields an empty or missing string.
        /// </summary>
        public static string GetUserDescription(this ConnStatus status)
        {
            switch (status)
            {
                case ConnStatus.Disconnected: return "Disconnected";
                case ConnStatus.Connecting: return "Connecting";
                case ConnStatus.Connected: return "Connected";
                case ConnStatus.Disconnecting: return "Disconnecting";
                case ConnStatus.HardwareNotPresent: return "Hardware Not Present";
                case ConnStatus.HardwareDisabled: return "Hardware Disabled";
                case ConnStatus.HardwareMalfunction: return "Hardware Malfunction";
                case ConnStatus.MediaDisconnected: return "Media Disconnected";
                case ConnStatus.Authenticating: return "Authenticating";
                case ConnStatus.AuthenticationSucceeded: return "Authentication Succeeded";
                case ConnStatus.AuthenticationFailed: return "Authentication Failed";
                case ConnStatus.InvalidAddress: return "Invalid Address";
                case ConnStatus.CredentialsRequired: return "Credentials Required";
                case ConnStatus.OtherUnknown: return "Other or Unknown";
                default: return "Other or Unknown";
            }
        }

    }
}
