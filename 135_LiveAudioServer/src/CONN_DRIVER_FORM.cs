/*
 * Adapts the console's audio I/O to the current hardware model, saves and restores the live I/O
 * project state, and keeps MADI redundancy in step with the sample rate.
 * ConsoleModelIOConfigurator turns the model into an I/O naming mode, a port-to-host-range
 * association mode and an availability table, and pushes each availability flag to the component
 * that owns that regularity. LiveIOProjectItem gathers snapshots from the internal I/O driver, the
 * MADI, FX loop and Blacklight controllers and the offline Dante devices into one Memento, and
 * loads them back in a fixed order. SampleRateRedundancyEnforcer listens to a bulk I/O
 * controller's events and forces redundancy on every primary MADI port only at 44.1 kHz.
 */
namespace LiveAudioServer
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Diagnostics;
  using System.Linq;

  using PRIRORA.AudioServer.IO;
  using PRIRORA.AudioServer.IO.Configuration;
  using PRIRORA.AudioServer.SystemCapabilities;
  using PRIRORA.Blacklight.GenericControl;
  using PRIRORA.BulkIO.GenericControl;
  using PRIRORA.BulkIO.GenericControl.Functions;
  using PRIRORA.ConsoleIO;
  using PRIRORA.IODevice;
  using PRIRORA.SolraLor;
  using PRIRORA.LocalIO;
  using PRIRORA.Madi.GenericControl;
  using PRIRORA.NetworkTypes;
  using PRIRORA.NetworkTypes.IODevice;
  using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
  using PRIRORA.UtilsLib;
  using PRIRORA.UtilsLib.Composition;

  /// <summary>
  /// Exported to composition as a server bootstrap component. The base ModelMonitor calls
  /// UpdateConfigurationAccordingToModel, and the two controllers are looked up from the base on
  /// each access rather than cached.
  /// </summary>
  [Export(typeof(IServerBootstrapComponent))]
  internal class ConsoleModelIOConfigurator : PRIRORA.AudioServer.IO.ModelMonitor, PRIRORA.UtilsLib.Composition.IServerBootstrapComponent
  {
    private PRIRORA.LocalIO.InternalIODriver internalIODriver;

    public ConsoleModelIOConfigurator()
    {
    }

    /// <summary>
    /// Filled in by composition; it stays null until the import is satisfied, and every model case
    /// except Undefined dereferences it.
    /// </summary>
    [Import]
    private PRIRORA.LocalIO.InternalIODriver InternalIODriver
    {
      get
      {
        return this.internalIODriver;
      }

      set
      {
        this.internalIODriver = value;
      }
    }
    private PRIRORA.Madi.GenericControl.GlobalMadiBufferCardsController MadiBufferCardsController
    {
      get
      {
        return base.GetGlobalIOController<GlobalMadiBufferCardsController>();
      }
    }

    private PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController MadiOnBlacklightController
    {
      get
      {
        return base.GetGlobalIOController<GlobalMadiOnBlacklightController>();
      }
    }

    /// <summary>
    /// Stereo and SixteenChannel pass false to the name refresh and association steps, while both
    /// ThirtyTwo models pass true. Each model also picks its own availability table. Undefined
    /// leaves the configuration untouched, and any other value throws. Names and associations are
    /// set before availability is applied, so connection statuses land on the freshly configured
    /// ports.
    /// </summary>
    protected override void UpdateConfigurationAccordingToModel()
    {
      switch (PRIRORA.UtilsLib.Singleton<SystemModel>.Instance.CurrentModel)
      {
        case PRIRORA.NetworkTypes.Model.Undefined:
          break;

        case PRIRORA.NetworkTypes.Model.Stereo:
          this.InternalIODriver.RefreshIONames(false);
          this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
          this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
          this.ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L200IOAvailability);
          break;

        case PRIRORA.NetworkTypes.Model.SixteenChannel:
          this.InternalIODriver.RefreshIONames(false);
          this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
          this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
          this.ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L300IOAvailability);
          break;

        case PRIRORA.NetworkTypes.Model.ThirtyTwoChannel:
          this.InternalIODriver.RefreshIONames(true);
          this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
          this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
          this.ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500IOAvailability);
          break;

        case PRIRORA.NetworkTypes.Model.ThirtyTwoPlusChannel:
          this.InternalIODriver.RefreshIONames(true);
          this.MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
          this.MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
          this.ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500PlusIOAvailability);
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Walks the three configurable regularities in turn and sets a connection status for each
    /// regular index. The availability table is queried with the index as given, but the setter
    /// receives index - 1, so index 1 of LocalMADI becomes slot 0 on the MADI buffer cards
    /// controller.
    /// </summary>
    private void ApplyIOAvailability(IoAvailability availability)
    {
      foreach (AssignerRegularity regularity in ConfigurableRegularities)
      {
        ISetsConnectionStatus<int> statusSetter = this.GetConnectionStatusSetter(regularity);
        foreach (int index in AssignerRegularityHelper.AllRegulars(regularity))
        {
          bool available = availability.GetAvailability(regularity, index);
          statusSetter.SetConnectionStatus(index - 1, available);
        }
      }
    }

    /// <summary>
    /// Maps a regularity to the component that accepts its connection status. Blacklight goes to
    /// the internal I/O driver, LocalMADI to the MADI buffer cards and AccessMADI to MADI on
    /// Blacklight. Any other regularity throws ArgumentException.
    /// </summary>
    public ISetsConnectionStatus<int> GetConnectionStatusSetter(AssignerRegularity regularity)
    {
      switch (regularity)
      {
        case PRIRORA.NetworkTypes.AssignerRegularity.Blacklight:
          return this.InternalIODriver;

        case PRIRORA.NetworkTypes.AssignerRegularity.LocalMADI:
          return this.MadiBufferCardsController;

        case PRIRORA.NetworkTypes.AssignerRegularity.AccessMADI:
          return this.MadiOnBlacklightController;

        default:
          throw new ArgumentException("Invalid regularity", "regularity");
      }
    }
    /// <summary>
    /// This yield order fixes the order in which ApplyIOAvailability updates the components.
    /// </summary>
    public static IEnumerable<AssignerRegularity> ConfigurableRegularities
    {
      get
      {
        yield return PRIRORA.NetworkTypes.AssignerRegularity.Blacklight;
        yield return PRIRORA.NetworkTypes.AssignerRegularity.LocalMADI;
        yield return PRIRORA.NetworkTypes.AssignerRegularity.AccessMADI;
      }
    }
  }

  /// <summary>
  /// A single shared instance is exported as a project item. The base class decides when
  /// BuildMemento and ApplyMemento run, and this class only maps components to Memento fields.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(PRIRORA.AudioServer.IO.ProjectItem))]
  internal sealed class LiveIOProjectItem : PRIRORA.AudioServer.IO.ProjectItem
  {
    private PRIRORA.LocalIO.InternalIODriver internalIODriver;

    private OutlineFactoryConditionInfo offlineDanteDevicesSnapshotter;

    public LiveIOProjectItem()
    {
    }

    [Import]
    private PRIRORA.LocalIO.InternalIODriver InternalIODriver
    {
      get
      {
        return this.internalIODriver;
      }

      set
      {
        this.internalIODriver = value;
      }
    }

    [Import]
    private OutlineFactoryConditionInfo OfflineDanteDevicesSnapshotter
    {
      get
      {
        return this.offlineDanteDevicesSnapshotter;
      }

      set
      {
        this.offlineDanteDevicesSnapshotter = value;
      }
    }

    private PRIRORA.Madi.GenericControl.GlobalMadiBufferCardsController MadiBufferCardsController
    {
      get
      {
        return base.GetController<GlobalMadiBufferCardsController>();
      }
    }

    private PRIRORA.ConsoleIO.GlobalFxLoopController FxLoopController
    {
      get
      {
        return base.GetController<GlobalFxLoopController>();
      }
    }

    private PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController MadiOnBlacklightController
    {
      get
      {
        return base.GetController<GlobalMadiOnBlacklightController>();
      }
    }

    /// <summary>
    /// Together with CurrentMinorVersion, this reports version 3.1 to the base ProjectItem.
    /// </summary>
    protected override int CurrentMajorVersion
    {
      get
      {
        return 3;
      }
    }

    protected override int CurrentMinorVersion
    {
      get
      {
        return 1;
      }
    }

    /// <summary>
    /// The base uses this type for the project memento, so it must match the cast in ApplyMemento.
    /// </summary>
    public override Type ProjectMementoType
    {
      get
      {
        return typeof(Memento);
      }
    }

    /// <summary>
    /// The internal I/O driver is yielded first, then everything the base contributes, then the
    /// offline Dante snapshotter last.
    /// </summary>
    protected override IEnumerable<ISnapshotable> SnapshotableComponents
    {
      get
      {
        yield return this.InternalIODriver;
        foreach (ISnapshotable component in base.SnapshotableComponents)
        {
          yield return component;
        }

        yield return this.OfflineDanteDevicesSnapshotter;
      }
    }

    /// <summary>
    /// Captures the current snapshot of each of the five components into one Memento, one field per
    /// component.
    /// </summary>
    protected override ProjectMemento BuildMemento()
    {
      return new Memento
      {
        InternalIOSettings = this.InternalIODriver.CurrentSnapshot,
        LocalMadiCardConfigurations = this.MadiBufferCardsController.CurrentSnapshot,
        EffectsLoopCardConfigurations = this.FxLoopController.CurrentSnapshot,
        BlacklightCardConfigurations = this.MadiOnBlacklightController.CurrentSnapshot,
        OfflineDanteDevicesSettings = this.OfflineDanteDevicesSnapshotter.CurrentSnapshot,
      };
    }

    /// <summary>
    /// The cast throws if the memento is not this Memento type. A null section is skipped, which
    /// leaves that component as it is. Sections load in a fixed order, and the first failed load
    /// throws, so sections already loaded stay applied and later ones are never attempted.
    /// </summary>
    protected override void ApplyMemento(ProjectMemento projectMemento)
    {
      Memento memento = (Memento)projectMemento;
      InternalIOSettings[] internalIOSettings = memento.InternalIOSettings;
      if (internalIOSettings != null)
      {
        Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
        if (!this.InternalIODriver.LoadSnapshot(internalIOSettings))
        {
          throw new InvalidOperationException("Failed to load internal I/O configuration.");
        }
      }

      CardConfiguration[] localMadiConfigurations = memento.LocalMadiCardConfigurations;
      if (localMadiConfigurations != null)
      {
        Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");
        if (!this.MadiBufferCardsController.LoadSnapshot(localMadiConfigurations))
        {
          throw new InvalidOperationException("Failed to load MADI configuration.");
        }
      }

      CardConfiguration[] fxLoopConfigurations = memento.EffectsLoopCardConfigurations;
      if (fxLoopConfigurations != null)
      {
        Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");
        if (!this.FxLoopController.LoadSnapshot(fxLoopConfigurations))
        {
          throw new InvalidOperationException("Failed to load Fx Loop configuration.");
        }
      }

      CardConfiguration[] blacklightConfigurations = memento.BlacklightCardConfigurations;
      if (blacklightConfigurations != null)
      {
        Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");
        if (!this.MadiOnBlacklightController.LoadSnapshot(blacklightConfigurations))
        {
          throw new InvalidOperationException("Failed to load Blacklight configuration.");
        }
      }

      OfflineDeviceSettingsCollection offlineDevicesSettings = memento.OfflineDanteDevicesSettings;
      if (offlineDevicesSettings != null)
      {
        Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");
        if (!this.OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDevicesSettings))
        {
          throw new InvalidOperationException("Failed to load offline Dante devices configuration.");
        }
      }
    }
  }

  /// <summary>
  /// Keeps the ForcingRedundancyOn flag of every primary MADI port's redundancy function in line
  /// with the controller's current sample rate.
  /// </summary>
  public class SampleRateRedundancyEnforcer
  {
    private readonly BulkIOFamilyController controller;

    /// <summary>
    /// Change it only through the ForcingRedundancyOn property, because the property setter is what
    /// pushes the value to the port functions.
    /// </summary>
    private bool forcingRedundancyOn;

    private SampleRate sampleRate;

    /// <summary>
    /// The controller is stored before ForcingRedundancyOn is set, because the setter enumerates
    /// that controller's ports. Events are subscribed last, so the initial rate comes from the
    /// status object rather than from an event.
    /// </summary>
    public SampleRateRedundancyEnforcer(BulkIOFamilyController controller, ConsoleSampleRateStatus sampleRateStatus)
    {
      PriroraAssert.Assert(controller != null);
      PriroraAssert.Assert(((SampleRateStatus)sampleRateStatus).SampleRate.HasValue);
      this.controller = controller;
      this.sampleRate = ((SampleRateStatus)sampleRateStatus).SampleRate.Value;
      this.ForcingRedundancyOn = this.IsRedundancyRequired();
      controller.SampleRateChanged += this.OnSampleRateChanged;
      controller.ClearedSnapshotData += this.OnClearedSnapshotData;
    }
    /// <summary>
    /// True only at 44.1 kHz; 48 kHz and every other rate give false.
    /// </summary>
    private bool IsRedundancyRequired()
    {
      return this.sampleRate == SampleRate.FortyFourPointOne;
    }
    public BulkIOFamilyController Controller
    {
      get
      {
        return this.controller;
      }
    }

    /// <summary>
    /// This query is deferred, so each enumeration reads the controller's current range and port
    /// controllers.
    /// </summary>
    private IEnumerable<RedundancyEnabledStateFunction> RedundancyEnabledStateFunctions
    {
      get
      {
        return from rangeController in this.controller.MadiPortRangeControllers
               from portController in rangeController.PrimaryMadiPortControllers
               select portController.RedundancyEnabledStateFunction;
      }
    }

    public bool ForcingRedundancyOn
    {
      get
      {
        return this.forcingRedundancyOn;
      }

      // Assigning a value applies it at once to all current redundancy functions, even when the
      // value is unchanged.
      protected set
      {
        this.forcingRedundancyOn = value;
        this.ApplyForcingRedundancy();
      }
    }
    /// <summary>
    /// An Unknown rate skips clearing but still recomputes the flag. 44.1 kHz and 48 kHz first
    /// clear the devices on the primary ports, and any other rate throws before the flag is
    /// touched. For example, a change to 48 kHz clears the primary port devices, sets the flag to
    /// false and pushes false to each function.
    /// </summary>
    public virtual void UpdateForSampleRate()
    {
      SampleRate rate = this.sampleRate;
      if (rate != SampleRate.Unknown)
      {
        if (rate == SampleRate.FortyFourPointOne || rate == SampleRate.FortyEightKilohertz)
        {
          this.ClearPrimaryPortDevices();
        }
        else
        {
          throw new ArgumentOutOfRangeException("m_sampleRate");
        }
      }

      this.ForcingRedundancyOn = this.IsRedundancyRequired();
    }

    /// <summary>
    /// Clears devices on every primary port of every range, passing DoNotRemoveAnySettings as the
    /// removal policy.
    /// </summary>
    private void ClearPrimaryPortDevices()
    {
      foreach (MadiPortController portController in from rangeController in this.controller.MadiPortRangeControllers
                                                    from primaryController in rangeController.PrimaryMadiPortControllers
                                                    select primaryController)
      {
        portController.ClearAllDevices(DeviceCollection.RemovalPolicy.DoNotRemoveAnySettings);
      }
    }
    protected void ApplyForcingRedundancy()
    {
      foreach (RedundancyEnabledStateFunction function in this.RedundancyEnabledStateFunctions)
      {
        function.ForcingRedundancyOn = this.ForcingRedundancyOn;
      }
    }
    /// <summary>
    /// Re-runs the update with the stored rate; it does not read a new rate.
    /// </summary>
    public void Refresh()
    {
      this.UpdateForSampleRate();
    }
    /// <summary>
    /// The new rate is stored before the update so that UpdateForSampleRate and
    /// IsRedundancyRequired see it.
    /// </summary>
    private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
    {
      this.sampleRate = e.SampleRate;
      this.UpdateForSampleRate();
    }
    /// <summary>
    /// Clearing snapshot data can replace port state, so the stored rate is applied again.
    /// </summary>
    private void OnClearedSnapshotData(object sender, EventArgs e)
    {
      this.Refresh();
    }
  }
}
