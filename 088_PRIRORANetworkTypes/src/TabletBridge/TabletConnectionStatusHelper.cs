/*
 * Turns a tablet connection status into display text: three statuses get fixed wording and every
 * other value falls back to its enum name.
 */
namespace PRIRORA.NetworkTypes.TabletBridge
{
    public static class TabletConnectionStatusHelper
    {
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

                default:
                    // An undefined numeric value prints as its number, since Enum.ToString does
                    // that when no name matches.
                    return status.ToString();
            }
        }
    }
}
