/*
 * Builds receive-side analogue input channels on a slot. The static Create makes one driver per
 * consecutive channel number, and each is constructed over an AudioChannelDomainsBuilder with the
 * Rx I/O style. Each driver reports the local ownership domain and supports snapshotting over its
 * enumerated parameter collection. It also exposes mic, mode, gain, pad and overload parameters.
 * ActiveGainCompensationPointParameter picks the mic or line reset parameter from the mode's
 * current value, and ConfigureGainMapModes passes one line-mode parameter to both gain handlers.
 * Disposal releases the auto read-only handler and the ownership enforcer before the base channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice.Parameter;

namespace SB_16_12.Driver
{
  /// <summary>
  /// Analogue Input channel driver.
  /// </summary>
  [PublicAPI]
  internal sealed class AnalogueInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<AnalogueInputParameterId>
  {
    /// <summary>
    /// Create the Analogue Input channel drivers.
    /// </summary>
    /// <param name="slot"></param>
    /// <param name="flattenedIndex"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    [NotNull]
    [ItemNotNull]
    public static AnalogueInputChannelDriver[] Create(
      [NotNull] Slot slot,
      ushort flattenedIndex,
      ushort count)
    {
      // The one slot is shared by every driver made here and is passed to each constructor as its
      // lock object.
      PriroraAssert.Assert(slot != null, "slot != null");

      // Range yields count consecutive channel numbers starting at flattenedIndex, e.g.
      // flattenedIndex 4 and count 3 give channels 4, 5 and 6, and count 0 gives an empty array.
      // Both arguments are ushort, so the last number is at most 131069 and stays within Range's
      // int limit.
      var returnValue = Enumerable
        .Range(flattenedIndex, count)
        .Select(channelNumber => new AnalogueInputChannelDriver(slot, channelNumber))
        .ToArray();

      // Range produces exactly count items, so this check and the null check below hold for any
      // slot that passed the first assertion.
      PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

      PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "One or more result entries are null.");
      return returnValue;
    }

    /// <summary>
    /// A single trace source is shared by all instances, and it is what the Trace override returns.
    /// </summary>
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.AnalogueInputChannelDriver");

    private IBuildsRenraTroDeviceParameters renratro_device_parameters_builder;
    private SwitchDeviceParameter micParameter;
    private AnalogueInputModeDeviceParameter analogueInputModeParameter;
    private SignalOverloadFlagDeviceParameter signalOverloadFlag;
    private LatchingFlagDeviceParameter signalOverloadLatchingFlag;
    private ResetGainCompensationDeviceParameter micGainCompensationResetParameter;
    private ResetGainCompensationDeviceParameter lineGainCompensationResetParameter;
    private GainAdjustmentHandler micGainAdjustmentHandler;
    private MicModeAutoReadOnlyHandler micModeAutoReadOnlyHandler;
    private GainAdjustmentHandler lineGainAdjustmentHandler;
    private EnumeratedParametersCollection<AnalogueInputParameterId> parameters_collection;

    #region Ownership

    private LocalOwnershipEnforcer localOwnershipEnforcer;

    /// <summary>
    /// The null-conditional access makes this return null rather than throw when no enforcer has
    /// been set.
    /// </summary>
    IOwnershipContext IOwnable.OwnershipContext
    {
      get
      {
        return localOwnershipEnforcer?.OwnershipContext;
      }
    }

    /// <summary>
    /// Always the local domain, whatever the slot or channel number.
    /// </summary>
    public override DomainId? OwnershipDomainId
    {
      get
      {
        return DomainId.Local;
      }
    }

    #endregion

    #region Construction and Destruction

    /// <summary>
    /// The channel number from Create becomes the builder's index, while flattenedIndex is passed
    /// as the constant 1; the Rx style marks the channel as receive-side for routing.
    /// </summary>
    private AnalogueInputChannelDriver(
      [NotNull] Slot lockObject,
      int index)
      : base(
        new AudioChannelDomainsBuilder(
          lockObject,
          index: index,
          flattenedIndex: 1,
          ioStyle: RoutingAssignerArgs.IoStyle.Rx))
    {
    }

    /// <summary>
    /// The handlers are disposed only when disposing is true. The finally block makes base disposal
    /// run even if one of them throws, but an exception from the first handler skips disposal of
    /// the enforcer.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          micModeAutoReadOnlyHandler.Dispose();
          localOwnershipEnforcer.Dispose();
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    #endregion

    #region AudioChannel

    protected override string ParameterNamePrefix
    {
      // If there is any concern about parameter names changing, move the
      // final '.' into another string constant defined in this class.
      get
      {
        return "SB_16_12.AnalogueInput.";
      }
    }

    /// <summary>
    /// Returns the stored builder field rather than creating a builder per call.
    /// </summary>
    [NotNull]
    public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
    {
        return renratro_device_parameters_builder;
    }

    #endregion

    #region ISnapshottable

    /// <summary>
    /// Snapshot parameters
    /// </summary>
    [NotNull]
    EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.
      SnapshotParameters
    {
      get
      {
        return parameters_collection;
      }
    }

    /// <summary>
    /// Take snapshot.
    /// </summary>
    [NotNull]
    System.Collections.Generic.Dictionary<object, object> ISnapshottable.TakeSnapshot()
    {
      // Forwards to the generic TakeSnapshot typed on AnalogueInputParameterId and returns its
      // dictionary unchanged.
      return this.TakeSnapshot<AnalogueInputParameterId>();
    }

    /// <summary>
    /// Apply snapshot.
    /// </summary>
    bool ISnapshottable.ApplySnapshot([NotNull] Snapshot snapshot)
    {
      // The success flag comes straight from the generic ApplySnapshot.
      return this.ApplySnapshot<AnalogueInputParameterId>(snapshot);
    }

    #endregion

    #region Device Parameters

    // Convenience constructs:-

    public override StringDeviceParameter NameParameter { get; } = default;
    /// <summary>
    /// NameParameter above and this property are get-only with a default initialiser, so both keep
    /// that value for the object's lifetime.
    /// </summary>
    public override StringDeviceParameter LabelParameter { get; } = default;

    /// <summary>
    /// Exposes the switch field through the BoolDeviceParameter&lt;bool&gt; type.
    /// </summary>
    public BoolDeviceParameter<bool> MicParameter
    {
      get
      {
        return micParameter;
      }
    }

    public EnumDeviceParameter<AnalogueInputMode> AnalogueInputModeParameter
    {
      get
      {
        return analogueInputModeParameter;
      }
    }

    /// <summary>
    /// Only this class can replace the gain parameters; the compensation point and pad properties
    /// are private.
    /// </summary>
    internal GainDeviceParameter MicGainParameter { get; private set; } = default;
    CompensatedGainDeviceParameter MicGainCompensationPointParameter { get; set; } = default;

    SwitchDeviceParameter PadParameter { get; set; } = default;

    internal GainDeviceParameter LineGainParameter { get; private set; } = default;
    CompensatedGainDeviceParameter LineGainCompensationPointParameter { get; set; } = default;

    public ResetGainCompensationDeviceParameter ActiveGainCompensationPointParameter 
    {
      get
      {
        // The mode's current value is read on every call, so the result follows mode changes: Mic
        // selects the mic reset parameter, and any other mode selects the line one.
        var returnValue = (AnalogueInputMode)((DeviceParameter)analogueInputModeParameter).Value == AnalogueInputMode.Mic ?
          micGainCompensationResetParameter :
          lineGainCompensationResetParameter;

        PriroraAssert.Assert(returnValue != null);

        return returnValue;
      }
    }

    /// <summary>
    /// Both gain handlers must already be set. Each gets null as the first modifier argument and
    /// the same line-mode parameter as the second.
    /// </summary>
    public void ConfigureGainMapModes(IntDeviceParameter LineModeParameter)
    {
      PriroraAssert.Assert(LineModeParameter != null);
      micGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, LineModeParameter);
      lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, LineModeParameter);
    }

    /// <summary>
    /// A new two-element array is built on each read, with the plain overload flag first and the
    /// latching flag second.
    /// </summary>
    public IEnumerable<BoolDeviceParameter<bool>> SignalOverloadParameters
    {
      get
      {
        return new BoolDeviceParameter<bool>[] { signalOverloadFlag, signalOverloadLatchingFlag };
      }
    }

    #endregion

    #region HardwareObject

    public override SeverityTraceSource Trace
    {
      get
      {
        return trace;
      }
    }

    #endregion
  }
}
