/*
 * Drives each analogue input channel of the device as an audio channel keyed by
 * AnalogueInputParameterId. The static factory builds one driver per channel, and each driver gets
 * its own input-style domain builder. The constructor wires the gain/pad and trim monitors, a
 * mic-mode read-only handler and a local ownership enforcer. It then writes the channel name into
 * the InputName parameter. The name comes from the browsing channel when that yields one,
 * otherwise from the channel number, and it is written again whenever the browsing channel is set.
 * Dispose releases the handler and the enforcer before the base class.
 */
namespace PRIRORA.SB_32_24.Driver {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Globalization;
  using System.Linq;

  using PRIRORA.IODevice;
  using PRIRORA.IODevice.Control;
  using PRIRORA.IODevice.Parameter;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.SolraLor.Parameters;
  using PRIRORA.Severity;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Construction;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.TempestDante.IODevice.Ownership;
  using PRIRORA.TempestDante.IODevice.Ownership.Control;
  using PRIRORA.UtilsLib;

  using SolteRen.Browsing;

  using PRIRORA.WelveZo.Ownership;


  internal sealed class AnalogueInputChannelDriver :
    AudioChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable {
    /// <summary>
    /// Channel numbers run from 1 to numberOfChannels inclusive, so 4 gives drivers numbered 1, 2,
    /// 3 and 4, and 0 gives an empty array; every driver shares the importer's range builder.
    /// </summary>
    public static AnalogueInputChannelDriver[] CreateAudioChannels(
      ResourceImporter resourceImporter, Slot parentDomain, ushort numberOfChannels) {
      return Enumerable.Range(1, numberOfChannels).
        Select(channelNumber =>
               new AnalogueInputChannelDriver(parentDomain, channelNumber, resourceImporter.ParameterRangeBuilder)
        ).ToArray();
    }

    private AnalogueInputChannelDriver(Slot domain, int channelNumber,  ParameterRangeBuilder rangeBuilder) : base(
      new AudioChannelDomainsBuilder(domain, channelNumber, 1, NetworkTypes.RoutingAssignerArgs.IoStyle.Input),
      rangeBuilder) {
      // Both pad monitors watch the same Pad switch, one paired with the plain gain and one with
      // the compensated gain.
      _padGainMonitor =
        new PadGainMonitor(this.GainParameter, this.PadParameter);
      _compensatedPadGainMonitor =
        new PadGainMonitor(this.CompensatedGainParameter, this.PadParameter);

      // The handler is kept only as IDisposable, so within this class its only use is being
      // disposed in Dispose.
      _micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);
      _inputGainMonitor = new InputGainMonitor(this.TrimParameter);
      _compensatedInputGainMonitor =
        new InputGainMonitor(this.CompensatedTrimParameter);

      _ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
      // No browsing channel has been assigned yet at this point, so the first name written is the
      // channel number.
      this.RefreshName();
    }

    private static readonly SeverityTraceSource _trace =
      new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver", true);

    /// <summary>
    /// Stays null until the ITransmittedChannel setter runs, and GetName then falls back to the
    /// channel number.
    /// </summary>
    private SolteRen.Browsing.Channel _browsingChannel;

    private readonly PadGainMonitor _padGainMonitor;
    private readonly PadGainMonitor _compensatedPadGainMonitor;

    private readonly IDisposable _micModeAutoReadOnlyHandler;
    private readonly InputGainMonitor _inputGainMonitor;
    private readonly InputGainMonitor _compensatedInputGainMonitor;

    private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> _ownershipEnforcer;

    SolteRen.Browsing.Channel ITransmittedChannel.BrowsingChannel {
      get {
        return _browsingChannel;
      }
      // Writing the name again here keeps InputName in step with whichever browsing channel is
      // current.
      set {
        _browsingChannel = value;
        this.RefreshName();
      }
    }

    private StringDeviceParameter InputNameParameter {
      get {
        return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.InputName);
      }
    }

    internal GainDeviceParameter GainParameter {
      get {
        return this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.Gain);
      }
    }

    private CompensatedGainDeviceParameter CompensatedGainParameter {
      get {
        return this.GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.CompensatedGain);
      }
    }

    private SwitchDeviceParameter PadParameter {
      get {
        return this.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Pad);
      }
    }

    internal GainDeviceParameter TrimParameter {
      get {
        return this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.Trim);
      }
    }

    private CompensatedGainDeviceParameter CompensatedTrimParameter {
      get {
        return this.GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.CompensatedTrim);
      }
    }

    /// <summary>
    /// If no InputName parameter is found, this does nothing.
    /// </summary>
    public void RefreshName() {
      StringDeviceParameter parameter = this.InputNameParameter;
      if (parameter != null) {
        parameter.ProcessNativeValue(GetName());
      }
    }

    /// <summary>
    /// For example, channel 7 with no generated name yields "7"; the invariant culture keeps the
    /// digits the same whatever the locale.
    /// </summary>
    private string GetName() {
      return DanteDeviceIO.GenerateNameFromChannel(this._browsingChannel) ??
             base.Number.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The same int parameter is handed to all four monitors, in the order pad, compensated pad,
    /// trim, compensated trim.
    /// </summary>
    public void CreateMonitors(IntParameter parameter) {
      this._padGainMonitor.CreateMonitors(parameter);
      this._compensatedPadGainMonitor.CreateMonitors(parameter);

      this._inputGainMonitor.CreateMonitors(parameter);
      this._compensatedInputGainMonitor.CreateMonitors(parameter);
    }

    /// <summary>
    /// The sequence is deferred, so the two flags are looked up each time it is enumerated:
    /// ClipSafe first, then UpdateCompensatedGains.
    /// </summary>
    public IEnumerable<LatchingFlagDeviceParameter> LatchingFlagParameters {
      get {
        return new[] {
                       AnalogueInputParameterId.ClipSafe,
                       AnalogueInputParameterId.UpdateCompensatedGains
                     }.
          Select(this.GetDeviceParameter<LatchingFlagDeviceParameter>);
      }
    }

    public override SeverityTraceSource Trace {
      get {
        return _trace;
      }
    }

    public override DomainId? OwnershipDomainId {
      get {
        return DomainId.ChannelControls;
      }
    }

    IOwnershipContext IOwnable.OwnershipContext {
      get {
        return this._ownershipEnforcer.OwnershipContext;
      }
    }

    /// <summary>
    /// Only the managed handler and enforcer are released, and only when disposing is true; the
    /// finally block makes sure base.Dispose still runs if either of those throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        if (disposing) {
          this._micModeAutoReadOnlyHandler.Dispose();
          this._ownershipEnforcer.Dispose();
        }
      }
      finally {
        base.Dispose(disposing);
      }
    }
  }
}
