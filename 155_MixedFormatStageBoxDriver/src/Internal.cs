/*
 * Builds the drivers for one slot of a mixed-format stage box: analogue inputs (plain, with line
 * gain, or with mic gain and phantom power), analogue outputs, digital inputs and outputs created
 * in channel pairs, and a GPIO input. Most channel types have a static CreateDevice factory that
 * turns a slot and a channel count into an array of drivers, one per channel; the constructors
 * stay private. The GPIO input driver is built directly through its public constructor. Each audio
 * input driver builds a LocalOwnershipEnforcer in its constructor, exposes its context through
 * IOwnable and disposes it in Dispose before the base class is disposed. The gain-capable inputs
 * wrap their gain parameter in a GainAdjustmentHandler whose range modifiers are set in the
 * constructor and can be extended later through SetIfLevelControl.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.MixedFormatStageBox.Driver.Internal.PortDriversInternal;
using PRIRORA.MixedFormatStageBox.Internal;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Access;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.TransmittedDevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
  internal sealed class AnalogueInputChannelDriver : AudioInputChannel<AnalogueInputParameterId>, IOwnable
  {
    /// <summary>
    /// Static, so every instance of this driver writes to the same named trace source, which the
    /// Trace override returns.
    /// </summary>
    private static readonly SeverityTraceSource _trace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputChannelDriver");

    /// <summary>
    /// Assigned once in the constructor from BuildLocalOwnershipEnforcer; its context backs
    /// IOwnable.OwnershipContext and it is disposed with the driver.
    /// </summary>
    private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> _ownershipEnforcer;

    /// <summary>
    /// Channel numbers are consecutive from startingChannel. For example, startingChannel 5 and
    /// count 3 give drivers for channels 5, 6 and 7, and count 0 gives an empty array.
    /// </summary>
    public static AnalogueInputChannelDriver[] CreateDevice(Slot slot, ushort count, ushort startingChannel = 1)
    {
      return Enumerable.Range(startingChannel, count).Select(c => new AnalogueInputChannelDriver(slot, c)).ToArray();
    }

    /// <summary>
    /// Explicit interface member, so the context is reachable only through an IOwnable reference;
    /// it reads straight from the enforcer.
    /// </summary>
    IOwnershipContext IOwnable.OwnershipContext => _ownershipEnforcer.OwnershipContext;

    /// <summary>
    /// The parameter is looked up by id on every access rather than cached.
    /// </summary>
    public override StringDeviceParameter NameParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);

    public override StringDeviceParameter LabelParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label);

    #region Overrides of DanteDeviceIO

    public override SeverityTraceSource Trace => _trace;

    #endregion

    #region Construction

    /// <summary>
    /// The base constructor runs first and sets up the channel's domains as a single paired
    /// channel. The enforcer is built afterwards, and RefreshName is called last, once the rest of
    /// the constructor has run.
    /// </summary>
    private AnalogueInputChannelDriver([NotNull] Slot slot, int channel)
      : base(new AudioChannelDomainsBuilder(slot, channel, 1, IoStyle.EnforcePaired))
    {
      _ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

      RefreshName();
    }

    #endregion

    #region Ownership

    /// <summary>
    /// Every instance reports the same any-slot domain from LocalAssistantFactory, whatever slot it
    /// was created for.
    /// </summary>
    public override DomainId? OwnershipDomainId => LocalAssistantFactory.DomainIdAnySlot;

    #endregion

    #region Overrides of DanteDeviceIO

    /// <summary>
    /// Managed members are released only when disposing is true. The finally block makes
    /// base.Dispose run even if disposing the enforcer throws, and the null-conditional call
    /// tolerates a field that was never assigned.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          _ownershipEnforcer?.Dispose();
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    #endregion
  }


  /// <summary>
  /// Same structure as the plain analogue input driver, plus a handler that manages the range of
  /// the line gain parameter.
  /// </summary>
  internal sealed class AnalogueInputWithLineGainChannelDriver : AudioInputChannel<AnalogueInputWithLineGainParameterId>, IOwnable
  {
    private static readonly SeverityTraceSource _trace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");

    /// <summary>
    /// Created in the constructor around the LineGain parameter, with
    /// LineGain.ConfigureLineGainRange as the range callback.
    /// </summary>
    private readonly GainAdjustmentHandler _lineGainAdjustmentHandler;
    private readonly LocalOwnershipEnforcer<AnalogueInputWithLineGainParameterId> _ownershipEnforcer;

    public static AnalogueInputWithLineGainChannelDriver[] CreateDevice(Slot slot, ushort count, ushort startingChannel = 1)
    {
      return Enumerable.Range(startingChannel, count).Select(c => new AnalogueInputWithLineGainChannelDriver(slot, c)).ToArray();
    }

    IOwnershipContext IOwnable.OwnershipContext => _ownershipEnforcer.OwnershipContext;

    public override StringDeviceParameter NameParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.Name);

    public override StringDeviceParameter LabelParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.Label);

    /// <summary>
    /// Read in the constructor to build the gain handler, so the base class must already hold a
    /// LineGain parameter by then.
    /// </summary>
    internal GainDeviceParameter LineGain => GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithLineGainParameterId.LineGain);

    /// <summary>
    /// Adds a device-level range modifier to the line gain handler. It passes null as the first
    /// modifier and the given integer parameter as the second; the handler exists from construction
    /// onward, so this can be called at any time after CreateDevice.
    /// </summary>
    public void SetIfLevelControl(IntDeviceParameter ifLevelControl)
    {
      _lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, ifLevelControl);
    }

    #region Overrides of DanteDeviceIO

    public override SeverityTraceSource Trace => _trace;

    #endregion

    #region Construction

    private AnalogueInputWithLineGainChannelDriver([NotNull] Slot slot, int channel)
      : base(new AudioChannelDomainsBuilder(slot, channel, 1, IoStyle.EnforcePaired))
    {
      // The handler is built before the ownership enforcer and before RefreshName, in that order.
      _lineGainAdjustmentHandler = new GainAdjustmentHandler(LineGain, PRIRORA.MixedFormatStageBox.LineGain.ConfigureLineGainRange);
      _ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

      RefreshName();
    }

    #endregion

    #region Ownership

    public override DomainId? OwnershipDomainId => LocalAssistantFactory.DomainIdAnySlot;

    #endregion

    #region Overrides of DanteDeviceIO

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          _ownershipEnforcer?.Dispose();
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    #endregion
  }


  /// <summary>
  /// Mic variant of the analogue input: its gain range also depends on the phantom power switch,
  /// and a MicModeAutoReadOnlyHandler is attached for the driver's lifetime.
  /// </summary>
  internal sealed class AnalogueInputWithMicChannelDriver : AudioInputChannel<AnalogueInputWithMicParameterId>, IOwnable
  {
    private static readonly SeverityTraceSource _trace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");

    /// <summary>
    /// Wraps MicGain with MicGain.ConfigureMicGainRange and receives PhanPow as a channel-level
    /// range modifier.
    /// </summary>
    private readonly GainAdjustmentHandler _micGainAdjustmentHandler;
    /// <summary>
    /// Held only as IDisposable because the driver's sole duty toward the handler is to dispose it.
    /// </summary>
    private readonly IDisposable _disposableMicGainUpdator;
    private readonly LocalOwnershipEnforcer<AnalogueInputWithMicParameterId> _ownershipEnforcer;

    public static AnalogueInputWithMicChannelDriver[] CreateDevice(Slot slot, ushort count, ushort startingChannel = 1)
    {
      return Enumerable.Range(startingChannel, count).Select(c => new AnalogueInputWithMicChannelDriver(slot, c)).ToArray();
    }

    IOwnershipContext IOwnable.OwnershipContext => _ownershipEnforcer.OwnershipContext;

    public override StringDeviceParameter NameParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.Name);

    public override StringDeviceParameter LabelParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.Label);

    internal GainDeviceParameter MicGain => GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithMicParameterId.MicGain);

    /// <summary>
    /// Private because it is used here only as an input to the mic gain range.
    /// </summary>
    private SwitchDeviceParameter PhanPow => GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputWithMicParameterId.PhanPow);

    public void SetIfLevelControl(IntDeviceParameter ifLevelControl)
    {
      _micGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, ifLevelControl);
    }

    #region Overrides of DanteDeviceIO

    public override SeverityTraceSource Trace => _trace;

    #endregion

    #region Construction

    private AnalogueInputWithMicChannelDriver([NotNull] Slot slot, int channel)
      : base(new AudioChannelDomainsBuilder(slot, channel, 1, IoStyle.EnforcePaired))
    {
      _micGainAdjustmentHandler = new GainAdjustmentHandler(MicGain, PRIRORA.MixedFormatStageBox.MicGain.ConfigureMicGainRange);
      // Registers the phantom power switch as a channel modifier with the value -30 and no bool
      // parameter; the cast picks the overload that takes a BoolDeviceParameter.
      _micGainAdjustmentHandler.ConfigureChannelGainRangeModifiers(PhanPow, -30f, (BoolDeviceParameter) null);
      // Receives this driver after the gain handler is fully configured.
      _disposableMicGainUpdator = new MicModeAutoReadOnlyHandler<AnalogueInputWithMicParameterId>(this);
      _ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

      RefreshName();
    }

    #endregion

    #region Ownership

    public override DomainId? OwnershipDomainId => LocalAssistantFactory.DomainIdAnySlot;

    #endregion

    #region Overrides of DanteDeviceIO

    /// <summary>
    /// The mic mode handler is disposed before the ownership enforcer, and both are disposed before
    /// the base class.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          _disposableMicGainUpdator?.Dispose();
          _ownershipEnforcer?.Dispose();
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    #endregion
  }


  /// <summary>
  /// Outputs carry no ownership enforcer and do not implement IOwnable; each channel is set up as
  /// independent rather than paired.
  /// </summary>
  internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
  {
    private static readonly SeverityTraceSource _trace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");

    /// <summary>
    /// Numbering always starts at 1. The asserts check that slot is non-null, that exactly count
    /// drivers came back and that none of them is null.
    /// </summary>
    public static AnalogueOutputChannelDriver[] CreateDevice(Slot slot, ushort count)
    {
      PriroraAssert.Assert(slot != null, "slot != null");
      var result = Enumerable.Range(1, count).Select(c => new AnalogueOutputChannelDriver(slot, c)).ToArray();
      PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
      PriroraAssert.Assert(PriroraAssert.ForAll(result, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
      return result;
    }

    /// <summary>
    /// Asserts that the Name parameter exists before returning it.
    /// </summary>
    public override StringDeviceParameter NameParameter
    {
      get
      {
        var parameter = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
        PriroraAssert.Assert(parameter != null);
        return parameter;
      }
    }

    public override StringDeviceParameter LabelParameter
    {
      get
      {
        var parameter = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
        PriroraAssert.Assert(parameter != null);
        return parameter;
      }
    }

    #region Overrides of DanteDeviceIO

    public override SeverityTraceSource Trace => _trace;

    #endregion

    #region Construction

    /// <summary>
    /// Unlike the input drivers, the constructor adds nothing to the base setup and does not call
    /// RefreshName.
    /// </summary>
    private AnalogueOutputChannelDriver([NotNull] Slot slot, int channel)
      : base(new AudioChannelDomainsBuilder(slot, channel, 1, IoStyle.EnforceIndependent))
    {
    }

    #endregion
  }


  /// <summary>
  /// Digital inputs are created per channel pair, and each mono channel's number comes from its
  /// position within the pair.
  /// </summary>
  internal sealed class DigitalInputChannelDriver : AudioInputChannel<DigitalInputParameterId>, IOwnable
  {
    private static readonly SeverityTraceSource _trace = new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalInputChannelDriver");

    private readonly LocalOwnershipEnforcer<DigitalInputParameterId> _ownershipEnforcer;

    IOwnershipContext IOwnable.OwnershipContext => _ownershipEnforcer.OwnershipContext;

    /// <summary>
    /// Computed once in the constructor and returned by Number.
    /// </summary>
    private readonly ushort _number;

    #region Ownership

    /// <summary>
    /// Reports the any-MADI domain, unlike the analogue inputs, which use the any-slot domain.
    /// </summary>
    public override DomainId? OwnershipDomainId => LocalAssistantFactory.DomainIdAnyMadi;
    
    #endregion
    
    /// <summary>
    /// Enumerable.Range(1, count / 2) yields pair numbers, and integer division drops a remainder;
    /// count 8 gives pairs 1 to 4, count 7 gives pairs 1 to 3. Each pair shares one domains
    /// provider, which hands out a domains provider for each entry of NumbersInPair. The results
    /// are flattened, and the assert checks that the total equals count.
    /// </summary>
    public static DigitalInputChannelDriver[] CreateDevice(Slot slot, ushort count)
    {
      PriroraAssert.Assert(slot != null);

      var result = Enumerable.Range(1, count / 2)
                             .SelectMany(cp =>
                             {
                               // Built once per pair, so all drivers of a pair share it; the pair
                               // is set up as paired.
                               var domainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint) cp, IoStyle.EnforcePaired, 1);
                               return RensaviaAudioHelpers.NumbersInPair.Select(c => new DigitalInputChannelDriver(domainsProvider.GetDomainsProvider(c)));
                             })
                             .ToArray();

      PriroraAssert.Assert(result.Length == count, "result.Length == channelCount");

      return result;
    }

    #region Overrides of AudioInputChannel<DigitalInputParameterId>

    /// <summary>
    /// Returns the cached mono number instead of the base implementation.
    /// </summary>
    public override ushort Number => _number;

    #endregion
    
    #region Construction

    private DigitalInputChannelDriver([NotNull] IProvidesChannelDomains channelDomains)
      : base(channelDomains)
    {
      // Derives the mono number from the NetIO index and the index of the first net component;
      // First() throws if NetComponents is empty. The enforcer is built and RefreshName is called
      // only after this.
      _number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
      _ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

      RefreshName();
    }

    #endregion
    
    #region Control

    public override StringDeviceParameter NameParameter
    {
      get
      {
        var parameter = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);
        PriroraAssert.Assert(parameter != null);
        return parameter;
      }
    }

    public override StringDeviceParameter LabelParameter
    {
      get
      {
        var parameter = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);
        PriroraAssert.Assert(parameter != null);
        return parameter;
      }
    }

    #endregion

    #region Overrides of DanteDeviceIO

    public override SeverityTraceSource Trace => _trace;

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          _ownershipEnforcer?.Dispose();
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    #endregion
  }


  /// <summary>
  /// Output counterpart of the digital input: pairs are built the same way, but each channel is set
  /// up as independent and has no ownership enforcer.
  /// </summary>
  internal sealed class DigitalOutputChannelDriver : AudioOutputChannel<DigitalOutputParameterId>
  {
    private static readonly SeverityTraceSource _trace = new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalOutputChannelDriver");

    private readonly ushort _number;
    
    /// <summary>
    /// Uses the same pair arithmetic as the digital input factory, so count / 2 pairs are produced,
    /// and it asserts the length and that no entry is null.
    /// </summary>
    public static DigitalOutputChannelDriver[] CreateDevice(Slot slot, ushort count)
    {
      PriroraAssert.Assert(slot != null, "slot != null");
      var result = Enumerable.Range(1, count / 2)
                             .SelectMany(cp =>
                             {
                               var domainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint) cp, IoStyle.EnforceIndependent, 1);
                               return RensaviaAudioHelpers.NumbersInPair.Select(c => new DigitalOutputChannelDriver(domainsProvider.GetDomainsProvider(c)));
                             })
                             .ToArray();
      PriroraAssert.Assert(result.Length == count);
      PriroraAssert.Assert(PriroraAssert.ForAll(result, c => c != null));
      return result;
    }

    #region Construction

    private DigitalOutputChannelDriver([NotNull] IProvidesChannelDomains channelDomains)
      : base(channelDomains)
    {
      // Same derivation as the digital input, from the NetIO index and the first net component's
      // index.
      _number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
    }

    #endregion

    #region Overrides of AudioOutputChannel<DigitalOutputParameterId>

    public override ushort Number => _number;

    #endregion

    #region Control

    public override StringDeviceParameter NameParameter
    {
      get
      {
        var parameter = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Name);
        PriroraAssert.Assert(parameter != null);
        return parameter;
      }
    }

    public override StringDeviceParameter LabelParameter
    {
      get
      {
        var parameter = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Label);
        PriroraAssert.Assert(parameter != null);
        return parameter;
      }
    }

    #endregion

    #region Overrides of DanteDeviceIO

    public override SeverityTraceSource Trace => _trace;

    #endregion
  }


  /// <summary>
  /// GPIO input: it is built directly rather than through a CreateDevice factory, and it adds only
  /// a trace source to the base device IO.
  /// </summary>
  internal sealed class GpioInputDriver : DanteDeviceIO<GpioInputParameterId>
  {
    private static readonly SeverityTraceSource _trace = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");

    /// <summary>
    /// Uses GpiChannelDomainsBuilder with an independent IO style for the given slot channel.
    /// </summary>
    public GpioInputDriver([NotNull] Slot slot, int slotChannel)
      : base(new GpiChannelDomainsBuilder(slot, slotChannel, IoStyle.EnforceIndependent))
    {
    }

    #region Overrides of DanteDeviceIO

    public override SeverityTraceSource Trace => _trace;

    #endregion
  }
}
