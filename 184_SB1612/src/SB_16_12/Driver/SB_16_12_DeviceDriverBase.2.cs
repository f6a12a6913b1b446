/*
 * Holds what the SB 16.12 drivers share: a local ownership enforcer made in the constructor and
 * disposed with the driver, the RENSAVIA and diagnostic-event builders, and a misc-IO step that
 * adds Dante modules and then channel-switch inputs. Each channel-switch input gets its own
 * ownership enforcer, bound to the ownership-state parameter that the subclass supplies.
 * MeteredComponents joins the routing-mapped channels of the input and output providers, inputs
 * first. The analogue sub-host is named "Analogue", and every other sub-host id is named by the
 * base class.
 */
#region Imports

using System.Collections.Generic;
using System.Linq;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.SB_16_12.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using PRIRORA.SB_16_12.Annotations;

#endregion

namespace SB_16_12.Driver
{
  internal abstract class SB_16_12_DeviceDriverBase<TParameterId> :
    DanteDeviceDriver<TParameterId>,
    IOwnable
    where TParameterId : struct
  {
    /// <summary>
    /// Created once in the constructor and disposed only on Dispose(true).
    /// </summary>
    private readonly LocalOwnershipEnforcer<TParameterId> ownershipEnforcer;

    #region Construction & Destruction

    protected SB_16_12_DeviceDriverBase(IHostsDevices host, ushort indexOnHost)
      : base(host, indexOnHost)
    {
      // The enforcer is assigned before FinishInit runs, so the field is already set during
      // anything FinishInit triggers.
      ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
      FinishInit();
    }

    #endregion

    #region IOwnable Members

    /// <summary>
    /// Explicit implementation, so the enforcer's context is reachable only through an IOwnable
    /// reference.
    /// </summary>
    IOwnershipContext IOwnable.OwnershipContext
    {
      get { return ownershipEnforcer.OwnershipContext; }
    }

    /// <summary>
    /// Subclasses return their own ownership-state parameter. BuildAndAttachChannelSwitchInputs
    /// calls this after building the collection, to bind every switch input's enforcer.
    /// </summary>
    protected abstract LocalOwnershipStateDeviceParameter GetOwnershipStateParameter();

    #endregion

    #region DeviceDriverBase extensions

    protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
    {
      return new RensaviaChannelsBuilder();
    }

    protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
    {
      return new DirectoryDesignerGroupAttribute();
    }

    // Misc. DeviceIOs are extra elements of built-in interest to a particular
    // DanteDeviceDriver implementation, such as modules / units or additional
    // Dante IOs on the device which aren't covered by the base audio IOs.
    private void BuildAndAttachChannelSwitchInputs()
    {
      // One channel-switch input per RENSAVIA input pair. For example, 16 RENSAVIA inputs give 8 switches,
      // and an odd count rounds down, so 5 gives 2.
      var channelCount = (ushort) (this.GetValue(x => x.RensaviaInputCount)/2);

      // With fewer than two RENSAVIA inputs the count is 0, and no channel-switch sub-host is
      // built at all.
      if (channelCount != 0)
      {
        var builder = new ChannelSwitchInputBuilder {Count = channelCount};
        // The builder is disposed when this block ends, which is after the enforcers have been
        // bound.
        using (builder)
        {
          var binder = new OwnershipEnforcerBinder();
          DeviceIOCollection channelSwitchInputs = BuildAndAttachDeviceIOCollection(SubHostId.ChannelSwitchInputs, builder);
          // The binder's state must be set before ForEach runs, because BuildEnforcer reads it for
          // each input.
          binder.OwnershipState = GetOwnershipStateParameter();
          // Cast throws InvalidCastException if any input in the collection is not a
          // ChannelSwitchInput.
          channelSwitchInputs.Inputs.Cast<ChannelSwitchInput>().ForEach(binder.BuildEnforcer);
        }
      }
    }

    private void BuildAndAttachDanteModules()
    {
      var moduleCount = this.GetValue(x => x.DanteModuleCount);

      // A module count of zero skips the Dante module sub-host entirely.
      if (moduleCount != 0)
      {
        var builder = new DanteModuleBuilder {Count = moduleCount};
        using (builder)
        {
          this.BuildAndAttachDeviceIOCollection(SubHostId.DanteModules, builder);
        }
      }
    }

    protected override void BuildAndRegisterMiscIO()
    {
      // Dante modules are attached before the channel-switch inputs.
      BuildAndAttachDanteModules();
      BuildAndAttachChannelSwitchInputs();
    }

    #endregion

    #region DanteDeviceDriverBase Members

    protected override string NameFromSubHostId(SubHostId subHostId)
    {
      return subHostId == SubHostId.Analogue ? "Analogue" : base.NameFromSubHostId(subHostId);
    }

    public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers()
    {
      return new InputAudioChannelDriversProvider(this);
    }

    public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers()
    {
      return new OutputAudioChannelDriversProvider(this);
    }

    public override IEnumerable<IMeterable> MeteredComponents
    {
      get
      {
        // Each call creates new input and output providers. Input channels come before output
        // channels in the result, and each item is cast to IMeterable.
        return from metered in GetInputAudioChannelDrivers().RoutingMappedChannels.Concat( GetOutputAudioChannelDrivers().RoutingMappedChannels ) select (IMeterable) metered;
      }
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
      // The finally block makes base.Dispose run even if disposing the enforcer throws.
      try
      {
        if (disposing)
        {
          ownershipEnforcer.Dispose();
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    #endregion

    #region Nested type: OwnershipEnforcerBinder

    /// <summary>
    /// Carries the ownership-state parameter so that BuildEnforcer can be passed as a one-argument
    /// method group to ForEach.
    /// </summary>
    private sealed class OwnershipEnforcerBinder
    {
      public LocalOwnershipStateDeviceParameter OwnershipState;

      internal void BuildEnforcer(ChannelSwitchInput input)
      {
        input.BuildLocalOwnershipEnforcer(OwnershipState);
      }
    }

    #endregion
  }
}
