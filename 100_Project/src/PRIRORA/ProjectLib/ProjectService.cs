/*
 * Implements the WCF service that remote clients call to get the contract version, subscribe,
 * unsubscribe, ping and return replies to work requests. Subscribe wraps the caller's details and
 * current OperationContext in a RemoteProxyClient for the shared ProxyClientsManager, and that
 * client's channel Faulted and Closing events later reach ChannelDisconnected through
 * RemoveChannel. Every method that touches the manager does so under mClientsLock, which also
 * covers the channel event handlers and CleanPartition. Each interface operation sets a thread
 * debug name for the call, clears it in finally, and traces its exceptions instead of propagating
 * them.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;


namespace PRIRORA.ProjectLib
{
  /// <summary>
  /// Single instance context means one service object serves every session, so the client state in
  /// mClientManager is shared by all callers; ConcurrencyMode.Single has WCF dispatch one call into
  /// it at a time.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
  internal class ProjectService : KeepAliveService, IProjectService
  {
    private const int ProjectServiceVersionNumber = 1;

    private readonly ProxyClientsManager mClientManager;
    private readonly object mClientsLock = new object ();
    /// <summary>
    /// Read once when the service object is created; Subscribe flags each client whose network
    /// group string equals this one.
    /// </summary>
    private readonly string mNetworkGroup = NetworkGroupManager.Instance.GetNetworkGroup();

    public ProjectService(ProxyClientsManager clientManager)
    {
      mClientManager = clientManager;
    }

    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ProjectService",
                                                                                SourceLevels.Warning);

    int IProjectService.ProjectServiceVersion()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("ProjectService.ProjectServiceVersion");

        //Always increment this by '1' if the message contracts are changed.
        return ProjectServiceVersionNumber;  // just return the version - no waiting
      }
      catch ( Exception e)
      {
        Trace.TraceEvent( TraceEventType.Error, 0, "ProjectServiceVersion threw exception: {0}", e);
        // -1 cannot be confused with a real version, since the constant starts at 1.
        return -1;  // shouldn't happen, but return default if it does
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    // Multiple threads for this single instance service call, must guard the connections list with a mutex.
    void IProjectService.Subscribe(Guid guid, ClientSubscriptionData details)
    {
      try
      {
        ThreadManager.AddAndSetDebugName( "ProjectService.Subscribe");
        Trace.TraceEvent( TraceEventType.Information, 0,
                          @"Subscribe() {0}-{1}-{2} ID={3} NetGp={4} NetIndex={5} Ver={6}",
                            details.AppType, details.IpAddr, details.MachineName, guid, details.NetworkGroup,
                            details.NetworkIndex, details.Version);
        lock (mClientsLock)
        {
          var clientDetails = new ClientDetails(details.AppType, details.MachineName, details.NetworkGroup,
                                                details.NetworkIndex, details.ProcessId);
          var newProxy = new ProxyClientDetails(clientDetails, details.IpAddr,
                                                details.NetworkGroup.Equals(mNetworkGroup));

          if (details.NetworkIndex > 0 || details.NetworkIndex <= Server.MaxLocalClientIndex)
          {
            // OperationContext.Current is only available while this call executes, so it is
            // captured here to tie the proxy to the caller's session.
            var incomingClient = new RemoteProxyClient(newProxy, guid)
            {
              CurrentContext = OperationContext.Current
            };
            // Both events route a faulted or closing session to RemoveChannel, so the manager is
            // told of the loss even without an explicit Unsubscribe.
            incomingClient.Channel.Faulted += OnChannelFaulted;
            incomingClient.Channel.Closing += OnChannelClosing;

            mClientManager.AddRemoteProxyClient( incomingClient);
          }
          else
          {
            StatusBar.SendErrorMessage(new ErrorMsgEventArgs("Cannot connect showfile client from " + details.MachineName
                                                             + @", its network index is misconfigured.", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
            // This exception is caught by the handler below and only traced, so Subscribe returns
            // normally; the status-bar message is the visible signal.
            throw new InvalidOperationException(@"Bad client network index " + details.NetworkIndex);
          }
        }
      }
      catch ( Exception e)
      {
        Trace.TraceEvent( TraceEventType.Error, 0, "Subscribe threw exception: {0}", e);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    // Multiple threads for this single instance service call, must guard the connections list with a mutex.
    void IProjectService.Unsubscribe(Guid guid)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("ProjectService.Unsubscribe");
        lock (mClientsLock)
        {
          Trace.TraceEvent( TraceEventType.Information, 0,
                            "Unsubscribe from ID:{0}", guid);
          mClientManager.ClientIsUnsubscribed(guid);
        }
      }
      catch ( Exception e)
      {
        Trace.TraceEvent( TraceEventType.Error, 0, "Unsubscribe threw exception: {0}", e);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    void IProjectService.Ping(Guid guid, string message)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("ProjectService.Ping");
        Trace.TraceEvent( TraceEventType.Information, 0,
                          "Ping from ID:{0} with {1}", guid, message);
      }
      catch (Exception e)
      {
        Trace.TraceEvent( TraceEventType.Error, 0, "Ping threw exception: {0}", e);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    // Multiple threads for this single instance service call, must guard the connections list with a mutex.
    void IProjectService.ReturnRequestReply(Guid guid, ClientWorkRequest reply)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("ProjectService.ReturnRequestReply");
        lock (mClientsLock)
        {
          Trace.TraceEvent( TraceEventType.Information, 0, "ReturnRequestReply from ID:{0} with {1}", guid, reply.Description);

          // A reply for a guid the manager does not return is traced as a warning and dropped.
          var client = mClientManager.GetClient(guid);
          if ( client != null)
          {
            client.ReceiveRequestReply( reply);
          }
          else
          {
            Trace.TraceEvent( TraceEventType.Warning, 0,
                              "ReturnRequestReply no working client with ID {0} was found!", guid);
          }
        }
      }
      catch (Exception e)
      {
        Trace.TraceEvent( TraceEventType.Error, 0,
                          string.Format("ReturnRequestReply threw exception: {0} ", e));
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Registers a local client with its callback directly, under the same lock as remote
    /// subscriptions, so local and remote additions cannot interleave.
    /// </summary>
    public void CleanPartition(Client incomingClient, IProjectServiceCallback callback)
    {
      lock (mClientsLock)
      {
        mClientManager.AddLocalProxyClient(incomingClient, callback);
      }
    }

    private void OnChannelClosing(object sender, EventArgs e)
    {
      Trace.TraceEvent( TraceEventType.Information, 0, "ChannelOnClosing");
      // The as-cast yields null when sender is not a context channel, and RemoveChannel then does
      // nothing.
      RemoveChannel(sender as IContextChannel);
    }

    private void OnChannelFaulted(object sender, EventArgs e)
    {
      Trace.TraceEvent( TraceEventType.Information, 0, "ChannelOnFaulted");
      RemoveChannel(sender as IContextChannel);
    }

    private void RemoveChannel(IContextChannel ctx)
    {
      lock (mClientsLock)
      {
        if ( ctx != null)
        {
          mClientManager.ChannelDisconnected(ctx);
        }
      }
    }
   }
}
