namespace PRIRORA.SB_16_12.Driver
{
  using System.Linq;
  using PRIRORA.IODevice;
  using SolraLor.Domains;
  using Severity;
  using TempestDante.IODevice;
  using TempestDante.IODevice.Construction;
  using TempestDante.IODevice.Ownership;
  using TempestDante.IODevice.Ownership.Control;
  using UtilsLib;

  /// <summary>
  /// Common driver of the SB 16.12 device variants.
  /// </summary>
  internal abstract class SB_16_12_DeviceDriverBase<TParameterId> : DanteDeviceDriver<TParameterId>,
                                                                   IOwnable
    where TParameterId: struct
  {
    #region Data
    private readonly LocalOwnershipEnforcer<TParameterId> ownershipEnforcer;
    #endregion ~Data


    #region Events
    /// <summary>
    /// Overheating is not announced by this device.
    /// </summary>
    public override bool ShouldAnnounceOverheating
    {
      // Always false for every variant built on this base.
      get { return false; }
    }
    #endregion ~Events


    #region Constructors
    /// <summary>
    /// Construction.
    /// </summary>
    /// <param name="host">Host</param>
    /// <param name="slot">Slot</param>
    protected SB_16_12_DeviceDriverBase(IHostsDevices host, ushort slot)
      : base(host, slot)
    {
      // The enforcer is built before FinishInit so it exists while initialisation runs; Dispose
      // relies on it being non-null.
      this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

      this.FinishInit();
    }

    #endregion ~Constructors


    #region IOwnable
    IOwnershipContext IOwnable.OwnershipContext
    {
      get { return this.ownershipEnforcer.OwnershipContext; }
    }

    /// <summary>
    /// Gets the device parameter holding the local ownership state.
    /// </summary>
    protected abstract LocalOwnershipStateDeviceParameter GetLocalOwnershipStateParameter();
    #endregion ~IOwnable


    #region Helpers
    /// <summary>
    /// Gets the builder of the RENSAVIA audio channels.
    /// </summary>
    /// <returns>Builder of the RENSAVIA channels.</returns>
    protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
    {
      return new RensaviaChannelsBuilder();
    }

    /// <summary>
    /// Gets the builder of the diagnostic events.
    /// </summary>
    protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
    {
      return new DiagnosticEventsBuilder();
    }
    #endregion ~Helpers
    

    #region PriroraIODevice
    /// <summary>
    /// Builds one channel switch input per pair of RENSAVIA inputs and puts them under local ownership.
    /// </summary>
    private void BuildChannelSwitchInputs()
    {
      // One channel switch input per pair of RENSAVIA inputs; integer division drops an odd remainder,
      // e.g. 5 RENSAVIA inputs give 2 switch inputs.
      ushort num = (ushort)(SB_16_12_SpecificationAttribute.GetValue(this, specification => specification.RensaviaInputCount) / 2);
      // With fewer than 2 RENSAVIA inputs no Misc1 collection is built at all.
      if (num != 0)
      {
        using (var factory = new ChannelSwitchInputBuilder { Count = num })
        {
          DeviceIOCollection inputs = this.BuildAndAttachDeviceIOCollection(SubHostId.Misc1, factory);
          LocalOwnershipStateDeviceParameter ownershipState = this.GetLocalOwnershipStateParameter();
          // Cast throws if the builder produces anything other than ChannelSwitchInput; each input
          // gets its own enforcer tied to the device ownership state.
          inputs.Inputs.Cast<ChannelSwitchInput>().ForEach(input => input.BuildLocalOwnershipEnforcer(ownershipState));
        }
      }
    }

    /// <summary>
    /// Builds the Dante modules and puts them under local ownership.
    /// </summary>
    void BuildDanteModules()
    {
      var moduleCount = SB_16_12_SpecificationAttribute.GetValue(this, specification => specification.DanteModuleCount);
      // With no Dante modules in the specification, no Misc2 collection is built.
      if (moduleCount != 0)
      {
        using (var factory = new DanteModuleBuilder { Count = moduleCount })
        {
          DeviceIOCollection inputs = this.BuildAndAttachDeviceIOCollection(SubHostId.Misc2, factory);
          LocalOwnershipStateDeviceParameter ownershipState = this.GetLocalOwnershipStateParameter();
          // OfType filters rather than casts, so a collection holding both module kinds is
          // handled, each getting an enforcer from the matching call.
          inputs.Inputs.OfType<DanteModule>().ForEach(module => module.BuildLocalOwnershipEnforcer(ownershipState));
          inputs.Inputs.OfType<DanteModuleWithSrc>().ForEach(module => module.BuildLocalOwnershipEnforcer(ownershipState));
        }
      }
    }

    /// <summary>
    /// Builds the Dante modules and the channel switch inputs.
    /// </summary>
    protected override void BuildAndRegisterMiscIO()
    {
      // Dante modules are built before the channel switch inputs; both ask the derived class for
      // the ownership state parameter, so it must already be available.
      this.BuildDanteModules();
      this.BuildChannelSwitchInputs();
    }


    /// <summary>
    /// Gives the analogue sub host a human readable name.
    /// </summary>
    /// <param name="subHostId">Sub host</param>
    /// <returns>Name of the sub host</returns>
    protected override string NameFromSubHostId(SubHostId subHostId)
    {
      // Only Main is renamed; all other sub hosts keep the base name.
      if (subHostId == SubHostId.Main)
        return "Analogue";
      else
        return base.NameFromSubHostId(subHostId);
    }


    /// <summary>
    /// Provides the drivers of the input audio channels.
    /// </summary>
    /// <returns>Input audio channel drivers.</returns>
    public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers()
    {
      // A new provider is created on each call; nothing is cached.
      return new InputAudioChannelDriversProvider(this);
    }


    /// <summary>
    /// Provides the drivers of the output audio channels.
    /// </summary>
    /// <returns>Output audio channel drivers.</returns>
    public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers()
    {
      return new OutputAudioChannelDriversProvider(this);
    }
    #endregion


    #region IMonitorDevice Members

    /// <summary>
    /// Devices to measure.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<IMeterable> MeteredComponents
    {
      get
      {
        // Metered components are the routing-mapped input channels followed by the output
        // channels; providers are created afresh on every enumeration.
        return (from cn in this.GetInputAudioChannelDrivers().RoutingMappedChannels.Concat(this.GetOutputAudioChannelDrivers().RoutingMappedChannels)
                select (IMeterable)cn);
      }
    }
    #endregion ~IMonitorDevice Members


    #region IDisposable
    /// <summary>
    /// The enforcer is disposed only on explicit disposal; base.Dispose runs in finally so it is
    /// reached even if that throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          this.ownershipEnforcer.Dispose();
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
    #endregion ~IDisposable
  }
}
