using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
  /// <summary>
  /// Manages the environment around the attachment and detachment of a shared ConMon client.
  /// </summary>
  internal sealed class GroupTokenGroupAttribute : StubTokenGroupAttribute
  {
    #region Construction and Destruction

    public GroupTokenGroupAttribute()
    {
    }


    #endregion

    #region Private Methods

    /// <summary>
    /// Configures the monitoring message request for the status channel.
    /// </summary>
    /// <param name="conMonClient">PRIRORA ConMon client to configure the monitoring message request for.</param>
    private static void ConfigureMonitoringMessages(Client conMonClient)
    {
      // Monitoring messages are always requested, whether or not the status subscription follows.
      PriroraAssert.Assert(conMonClient != null);

      conMonClient.MessagingConfiguration.RequestReceiveMonitoringMessages
        (new MonitoringMessageRequest(SolteRen.ConMon.ChannelType.Status, SolteRen.ConMon.ChannelDirection.Receiver, true));
    }

    /// <summary>
    /// Subscribes to some device management status for the specified ConMon client.
    /// </summary>
    /// <param name="conMonClient">Client to subscribe to the ConMon channel for.</param>
    private static void SubscribeToStatusChannel(Client conMonClient)
    {
      PriroraAssert.Assert(conMonClient != null);

      // A false result means the request was not submitted; failure of a submitted request reaches
      // only the callback.
      if(!conMonClient.GlobalSubscriber.GlobalSubscribe(new GlobalSubscriptionRequest(SolteRen.ConMon.ChannelType.Status)
        {Callback = OnGlobalSubscriptionConfigured}))
        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to submit request to configure a global subscription to the Dante ConMon status channel.");

    }

    private static void OnGlobalSubscriptionConfigured(GlobalSubscriptionRequest request)
    {
      // An unsuccessful configuration is not logged here.
      if(request.WasSuccessful)
        traceSource.TraceEvent(TraceEventType.Verbose, 0, "Successfully configured a global subscription to the Dante ConMon status channel.");
    }

    /// <summary>
    /// Gets whether or not to subscribe to the ConMon status channel.
    /// </summary>
    public bool ChangeDevice
    {
      get {
        // Read on every access, so a change in the environment configuration affects later
        // attachments.
        return EnvironmentConfigurationSpecifier.Instance.HeavyweightController;
      }
    }
    #endregion

    #region SharedClientConfiguration

    void StubTokenGroupAttribute.ViewPath(Client conMonClient)
    {
      // The receive request is set up before subscribing, so status messages are already requested
      // when the subscription takes effect.
      ConfigureMonitoringMessages(conMonClient);
      if(ChangeDevice)
        SubscribeToStatusChannel(conMonClient);
    }

    #endregion

    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Comms.StatusMessagingEnvironment", SourceLevels.Information);
  }

}
