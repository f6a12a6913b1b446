using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
  public static class ServerConnectionDataHelper
  {
    /// <summary>
    /// Basic string for failure status
    /// </summary>
    public static string ServerStatusDescription (this ServerConnectionStatus status)
    {
      switch (status)
      {
        case ServerConnectionStatus.ConnectedRequiresPassword:
          return "Password required";
        case ServerConnectionStatus.InvalidOrError:
          return "Connection Error";
        case ServerConnectionStatus.ConnectedNegotiating:
          return "Waiting for server response";
        case ServerConnectionStatus.ConnectedSuccessfully:
          return "Connected OK";
        case ServerConnectionStatus.RejectedConnection:
          return "Rejected by server";
        // The displayed text does not come from the enum name, so check both when changing an
        // entry.
        case ServerConnectionStatus.Unavailable:
          return "Banned";
        case ServerConnectionStatus.Disconnected:
          return "Discovered";
        case ServerConnectionStatus.Full:
          return "Full";
        default:
          return status.ToString ();
      }
    }

    public static string ServerCommandDescription (this ServerConnectionCommand cmd)
    {
      return cmd.ToString();
    }
  }

  /// <summary>
  /// Shared between all (Server and client) that keeps a pair of client and server data to talk to
  /// </summary>
  [KnownType (typeof (EndpointDataPair))]
  [DataContract]
  public class EndpointDataPair
  {
    /// <summary>
    /// Both endpoints start as placeholders, so Client and Server are never null after
    /// construction.
    /// </summary>
    public EndpointDataPair ()
    {
      Client = new ClientConnectionData (ComponentType.UnSet, "Unset");
      Server = new ServerConnectionData (ComponentType.UnSet, "Unset");

      ConnectionWatchInterval = DefaultWatchInterval;
    }

    /// <summary>
    /// Client and Server are copied into new objects so the two pairs can change independently. The
    /// watch interval resets to the default instead of being copied, and the remaining members keep
    /// their default values.
    /// </summary>
    public EndpointDataPair (EndpointDataPair e)
    {
      Client = new ClientConnectionData (e.Client);
      Server = new ServerConnectionData (e.Server);

      ConnectionWatchInterval = DefaultWatchInterval;
    }

    /// <summary>
    /// Written on the wire, unlike the static intervals below, which each side holds locally.
    /// </summary>
    public static readonly int NumFastConnectionAttempts = 5;

    /// <summary>
    /// Normal monitoring - e.g. Server
    /// </summary>
    public static readonly TimeSpan DefaultWatchInterval = TimeSpan.FromSeconds (2);

    /// <summary>
    /// Fast watching monitoring for discovery - e.g. client
    /// </summary>
    public static readonly TimeSpan FastWatchInterval = TimeSpan.FromMilliseconds (100);
    
    /// <summary>
    /// When monitoring, how often to retry when not enogh data yet received.
    /// Note - no reason for these to be the same as they are between different servers
    /// </summary>
    [DataMember]
    public TimeSpan ConnectionWatchInterval { get; set; }

    [DataMember]
    public ServerLocation ClientsIdeaOfServerLocation { get; set; }

    [DataMember]
    public ClientConnectionData Client { get; set; }

    [DataMember]
    public ServerConnectionData Server { get; set; }

    [DataMember]
    public int FaultCount { get; set; }

    [DataMember]
    public int ReConnectAttempts { get; set; }
  }
}
