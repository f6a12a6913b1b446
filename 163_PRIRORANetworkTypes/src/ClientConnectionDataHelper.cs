/*
 * Extension methods that turn client connection enums into display text; commands use the enum
 * name, and statuses get wording for three cases.
 */
namespace PRIRORA.NetworkTypes
{
  public static class ClientConnectionDataHelper
  {

    public static string ClientCommandDescription (this ClientConnectionCommand cmd)
    {
      return cmd.ToString ();
    }

    public static string ClientStatusDescription (this ClientConnectionStatus status)
    {
      switch (status)
      {
        case ClientConnectionStatus.AwaitingAuthorisation:
          return "Awaiting authorisation";
        case ClientConnectionStatus.JoinedAwaitingPassword:
          return "Awaiting password from user";
        case ClientConnectionStatus.UnSet:
          return "Unknown";
      }

      // Every other status shows its enum name.
      return status.ToString ();
    }
  }
}
