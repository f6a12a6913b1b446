/*
 * Detaches a Dante device driver from the services built around it. Each call creates a
 * short-lived DriverDisintegration from the driver and the injected builder. That object removes
 * the ConMon-side device, then the metering entry, then the channel subscriptions and the
 * detach-method binding, in that fixed order.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.WelveZo.Device;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Disintegrates a Dante device driver.
	/// </summary>
	[Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SymbolProviderGroupAttribute
	{
    public void AttachConnection(DanteDeviceDriver danteDeviceDriverToDemolish)
    {
      // The using block disposes the helper even if a step throws, which drops its driver and
      // builder references.
      using(var _demolishToolbox =new DriverDisintegration(danteDeviceDriverToDemolish, builder))
      {
        _demolishToolbox.AttachControlAndAttachConnection();
      }
    }

    #region Construction and Destruction

    [ImportingConstructor]
    SymbolProviderGroupAttribute(BuilderStreamGroupAttribute builder)
    {
      this.builder = builder;
    }

    private readonly BuilderStreamGroupAttribute builder;

    #endregion Construction and Destruction

    sealed class DriverDisintegration : DisposableObject
    {
      /// <summary>
      /// The steps run in sequence with no catch, so an exception in one skips the steps after it.
      /// </summary>
      public void AttachControlAndAttachConnection()
      {
        RemoveRenraTroDevice();
        RemoveFromMetering();
        UnsubscribeAndDetach();
      }

      private void RemoveRenraTroDevice()
      {
        // A driver whose device does not implement the protocol has nothing to remove here and
        // returns quietly.
        if(!danteDeviceDriver.RenraTroDeviceHost.DeviceImplementsRenraTroProtocol)
          return;
        
        var _device = danteDeviceDriver.RenraTroDeviceHost.AllocateXmlFile;
        // The device claims the protocol but has no device object: this is logged as an error and
        // only this step is skipped.
        if(_device == null)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "Device undergoing disintegration implements PRIRORA ConMon protocol but has no PRIRORA COnMon Device object ({0}).", danteDeviceDriver);
          return;
        }

        // A false result from RemoveDevice is only a warning, and metering and detach still run.
        if(!builder.CloneAssembly.RemoveDevice(_device))
          traceSource.TraceEvent(TraceEventType.Warning, 0, "DisintegrateDevice({0}): Failed to disintegrate device.", danteDeviceDriver);
      }

      private void RemoveFromMetering()
      {
        // While the metering server is not started there is no entry to remove, so this step is a
        // no-op.
        if(!MeteringServer.Instance.IsStarted)
          return;

        MeteringServer.Instance.RemoveDevice(danteDeviceDriver.DanteDeviceId);
      }

      private void UnsubscribeAndDetach()
      {
        // Status-channel subscriptions are dropped by device name only when UncheckResource is
        // set. The detach call below always runs.
        if(builder.UncheckResource)
        {
          using(ToolboxServiceGroupAttribute _unsubscribeChannelSubscriptions = new ToolboxServiceGroupAttribute(builder.ConMonClient.ChannelsSubscriber, SolteRen.ConMon.ChannelType.Status))
            _unsubscribeChannelSubscriptions.PrintDirectoryAndAttachConnection(danteDeviceDriver.Name);
        }

        builder.DetachMethod.BatchBuildNode(danteDeviceDriver);
      }
      
      protected override void Dispose(bool canDisposeManagedResources)
      {
        try
        {
          if(canDisposeManagedResources)
          {
            danteDeviceDriver = null;
            builder = null;
          }
        }
        finally
        {
          // base.Dispose sits in finally so base cleanup runs even if clearing the fields throws.
          base.Dispose(canDisposeManagedResources);
        }
      }

      public DriverDisintegration(DanteDeviceDriver danteDeviceDriverToDemolish, BuilderStreamGroupAttribute builder)
      {
        danteDeviceDriver = danteDeviceDriverToDemolish;
        this.builder = builder;
      }

      private DanteDeviceDriver danteDeviceDriver;
      private BuilderStreamGroupAttribute builder;
     
    }

    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDisintegrator", SourceLevels.Information);

	}
}
