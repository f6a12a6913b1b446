/*
 * Turns a TabletConnectionStatus into display text.
 */
namespace PRIRORA.NetworkTypes.TabletBridge
{
    public static class TabletConnectionStatusHelper
    {
        /// <summary>
        /// Three statuses get hand-written text; any other value, including an undefined number,
        /// falls back to the enum's ToString name or number.
        /// </summary>
        public static string Description(this TabletConnectionStatus status)
        {
            switch (status)
            {
                case TabletConnectionStatus.AwaitingAuthorisation:
                    return "Awaiting authorisation";
                
                case TabletConnectionStatus.JoinedAwaitingPassword:
                    return "Awaiting password from user";
                
                case TabletConnectionStatus.UnSet:
                    return "Unknown";
            }

            return status.ToString();
        }
    }
}
