/*
 * Single Tempest Dante environment for the I/O device client, created by MEF as a shared export.
 * It registers itself as the ConMon client provider and is reachable through the static
 * ReplaceResource once built. When the ConMon client changes, each imported
 * ControlSetDatabaseEditor is handed the new client, and ClientAvailable is raised if one exists.
 * Metering needs both the global configuration and the base class to allow it, and only
 * Dante-enabled nodes pass the node filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolteRen;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;


namespace PRIRORA.TempestDante.IODevice
{

  [Export(typeof (TempestDanteEnvironment))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DeviceTableDatabaseEditor : TempestDanteEnvironment, IProvidesConMonClient
  {
    [Import]
    private BuilderDatabaseEditor firstUserData;

    [ImportMany]
    private IEnumerable<ControlSetDatabaseEditor> idLength;

    private EventHandler timerHandle;

    private readonly NodeFilterSpecification colorLength = new NodeFilterSpecification(new[] {new NodeFilter(p => p.Device.IsDanteEnabled)});
    private static DeviceTableDatabaseEditor outputID;
    private static readonly Object previousSyncObject = new Object();

    private DeviceTableDatabaseEditor()
      : base(MeteringServer.Instance)
    {
      ConMonClientProvider.Instance.RegisterProvider(this);

      // The lock and null check make any second construction throw, so only the first instance is
      // stored.
      lock (previousSyncObject)
      {
        if (outputID != null)
        {
          throw new InvalidOperationException(this.GetType() + " has already been initialised");
        }

        outputID = this;
      }
    }

    internal static DeviceTableDatabaseEditor ReplaceResource
    {
      get
      {
        // Reads under the constructor's lock; the assertion checks that an instance was already
        // stored.
        lock (previousSyncObject)
        {
          PriroraAssert.Assert(outputID != null, "TempestDanteEnvironment Instance used before construction.");
          return outputID;
        }
      }
    }
    public override string Name
    {
      get { return "Tempest Dante I/O device client"; }
    }

    public override Boolean MeteringIsEnabled
    {
      get
      {
        if (!EnvironmentConfigurationSpecifier.Instance.MeteringIsEnabled)
        {
          return false;
        }

        return base.MeteringIsEnabled;
      }
    }

    public override NodeFilterSpecification NodeFilters
    {
      get { return this.colorLength; }
    }

    protected override IHandlesNetworkActivity NetworkActivityHandler
    {
      get { return this.firstUserData; }
    }

    protected override void HandleConMonClientChanged()
    {
      base.HandleConMonClientChanged();

      foreach (ControlSetDatabaseEditor busMonitor in this.idLength)
      {
        busMonitor.DisconnectToolbox(this.ConMonClient);
      }

      // ClientAvailable is raised only for a non-null client, so clearing the client notifies no
      // one.
      if (this.ConMonClient != null)
      {
        this.ProcessDrive();
      }
    }

    Client IProvidesConMonClient.Client
    {
      get { return this.ConMonClient; }
    }

    public event EventHandler ClientAvailable
    {
      add
      {
        EventHandler value2;
        EventHandler value3 = timerHandle;

        // Lock-free add: combine with the last seen list and publish only if the field still holds
        // it. Otherwise CompareExchange returns the newer list and the loop retries with it.
        do
        {
          value2 = value3;
          EventHandler value4 = (EventHandler) Delegate.Combine(value2, value);
          value3 = System.Threading.Interlocked.CompareExchange(ref timerHandle, value4, value2);
        } while (value3 != value2);
      }

      remove
      {
        EventHandler value2;
        EventHandler value3 = timerHandle;

        // Same retry loop for removal; removing a handler that was never added leaves the list
        // unchanged.
        do
        {
          value2 = value3;
          EventHandler value4 = (EventHandler) Delegate.Remove(value2, value);
          value3 = System.Threading.Interlocked.CompareExchange(ref timerHandle, value4, value2);
        } while (value3 != value2);
      }
    }

    private void ProcessDrive()
    {
      // Copying to a local first means a handler removed on another thread between the check and
      // the call cannot cause a null invocation.
      EventHandler isValid = this.timerHandle;
      if (isValid != null)
      {
        isValid(this, EventArgs.Empty);
      }
    }

    Boolean IProvidesConMonClient.ClientIsAvailable
    {
      get { return this.ClientIsAvailable; }
    }
  }
}
