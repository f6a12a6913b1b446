/*
 * Extension methods turn client connection commands and statuses into display text: commands
 * always use their enum name, three statuses get fixed wording, and every other status falls back
 * to its enum name.
 */
namespace PRIRORA.NetworkTypes
{
  public static class ClientConnectionDataEx
  {
    public static string ClientCommandDescription( this ClientConnectionCommand cmd )
    {
      return cmd.ToString();
    }

    public static string ClientStatusDescription( this ClientConnectionStatus status )
    {
      switch( status )
      {
        case ClientConnectionStatus.AwaitingAuthorisation:
          return "Awaiting authorisation";

        case ClientConnectionStatus.JoinedAwaitingPassword:
          return "Awaiting password from user";

        case ClientConnectionStatus.UnSet:
          return "Unknown";
      }
      return status.ToString();
    }
  }
}
