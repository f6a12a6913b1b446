namespace PRIRORA.TempestDante.IODevice
{
  using System.ComponentModel.Composition;
  using System.Diagnostics;
  using PRIRORA.Severity;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.Metering;
  using PRIRORA.UtilsLib;

  /// <summary>
  /// Disintegrates a <see cref="DanteDeviceDriver"/>, i.e. revokes all external references to it, so it may be garbage collected.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  internal sealed class ToolboxSiteToolboxSite
  {
    /// <summary>
    /// Reference to the type-specific trace source (required so that we don't use multiple instances).
    /// </summary>
    private static readonly SeverityTraceSource Tracer =
      new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDisintegrator", SourceLevels.Information);

    /// <summary>
    /// The inverse composer that will release the inverted composition to disintegrate the <see cref="DanteDeviceDriver"/> driver.
    /// </summary>
    private readonly ProcessTokenToolboxSite bootstrapper;

    /// <summary>
    /// Initializes a new instance of the <see cref="ToolboxSiteToolboxSite"/>
    /// class to disintegrate it.
    /// </summary>
    /// <param name="bootstrapper">
    /// The <see cref="ProcessTokenToolboxSite"/> that declares the disintegration.
    /// </param>
    [ImportingConstructor]
    private ToolboxSiteToolboxSite(ProcessTokenToolboxSite bootstrapper)
    {
      this.bootstrapper = bootstrapper;
    }

    /// <summary>
    /// Disintegrates the supplied <see cref="DanteDeviceDriver"/> object, i.e. nullifies all extant references to it.
    /// </summary>
    /// <param name="device">
    /// The device to disintegrate.  May not be <see langword="null"/>.
    /// </param>
    public void BuildAssistant(DanteDeviceDriver device)
    {
      // The using block guarantees that the device and bootstrapper references are dropped even if
      // a step throws.
      using (Disintegration disintegration = new Disintegration(device, bootstrapper))
      {
        disintegration.Disintegrate();
      }
    }

    /// <summary>
    /// DisintegrateDevice of a <see cref="DanteDeviceDriver"/> instance being torn-down by the service host.
    /// </summary>
    private sealed class Disintegration : DisposableObject
    {
      /// <summary>
      /// The device being disintegrated.
      /// </summary>
      private DanteDeviceDriver device;

      /// <summary>
      /// The adaptor bootstrapper that the method supplied to use the instance.
      /// </summary>
      private ProcessTokenToolboxSite bootstrapper;

      /// <summary>
      /// Initializes a new <see cref="Disintegration"/> instance to disintegrate the specified device with the specified bootstrapper.
      /// </summary>
      /// <param name="device">
      /// The <see cref="DanteDeviceDriver"/> driver being disintegrated.
      /// </param>
      /// <param name="bootstrapper">
      /// The <see cref="ProcessTokenToolboxSite"/> requesting the deletion.
      /// </param>
      public Disintegration(DanteDeviceDriver device, ProcessTokenToolboxSite bootstrapper)
      {
        this.device        = device;
        this.bootstrapper = bootstrapper;
      }

      /// <summary>
      /// DisintegrateDevice the device.
      /// </summary>
      public void Disintegrate() 
      {
        // The steps run in a fixed order: connection monitoring, then metering, then the status
        // subscription. An exception in one step skips the steps after it.
        RemoveFromConMon();
        RemoveFromMetering();
        UnsubscribeStatusChannel();
      }

      private void RemoveFromConMon()
      {
        ConMonDeviceHost conMonHost = device.ConMonDeviceHost;
        // A device with no connection-monitoring host, or one that does not implement that
        // protocol, has nothing to remove.
        if (conMonHost == null || !conMonHost.DeviceImplementsConMonProtocol)
        {
          return;
        }

        var conMonDevice = conMonHost.ConMonDevice;
        if (conMonDevice == null)
        {
          Tracer.TraceEvent(TraceEventType.Error, 0, @"Device undergoing disintegration implements the ConMon protocol but has no ConMon Device object ({0}).", device);
          return;
        }
        
        // If the gateway is null, the ?? makes the condition false, so nothing is logged. A
        // warning is logged only when RemoveDevice returns false.
        if (!device.ConMonMessagingGateway?.RemoveDevice(conMonDevice) ?? false)
        {
          Tracer.TraceEvent(TraceEventType.Warning, 0, @"DisintegrateDevice({0}): Failed to disintegrate device.", device);
        }
      }

      private void RemoveFromMetering()
      {
        // When the metering server is not started, removal is skipped.
        if (!MeteringServer.Instance.IsStarted) return;

        MeteringServer.Instance.RemoveDevice(device.DanteDeviceId);
      }

      /// <summary>
      /// Disintegrates the subscriber that the <see cref="IDeviceDriver" /> uses to maintain volatile information about the device. 
      /// </summary>
      private void UnsubscribeStatusChannel()
      {
        // The status channel is unsubscribed only when AllocateImage is set. The request is keyed
        // by device name, not by id.
        if (bootstrapper.AllocateImage)
        {
          bootstrapper.ConMonClient.DeviceChannelSubscriber.Unsubscribe(
                new SolteRen.ConMon.SubscriptionRequest(SolteRen.ConMon.ChannelType.Status, device.Name));
        }
      }

      protected override void Dispose(bool canDisposeManagedResources)
      {
        try
        {
          if (canDisposeManagedResources)
          {
            // The references are cleared only on an explicit dispose, so the disintegrated driver
            // is not kept reachable.
            device        = null;
            bootstrapper = null;
          }
        }
        finally
        {
          base.Dispose(canDisposeManagedResources);
        }
      }
    }
  }
}
