/*
 * Builds receive-side input channels whose domains come from a
 * CompensatedAudioChannelDomainsBuilder, with Create making one driver per consecutive channel
 * number on a shared slot. Each driver reports the local ownership domain and exposes mic, gain,
 * compensation point, pad and overload parameters. The caller can apply one line-mode parameter to
 * both its mic and line gain handlers. It implements neither ISnapshottable nor IOwnable, so
 * snapshots and ownership context go only through the analogue input driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice.Parameter;


namespace SB_16_12.Driver
{
  /// <summary>
  /// Monitor Panel compensated input channel driver.
  /// </summary>
  /// <remarks>
  /// A channel handling an analogue input with gain compensation.
  /// </remarks>
  [PublicAPI]
  internal sealed class CompensatedInputChannelDriver : AudioInputChannel, ITransmittedChannel
  {
    /// <summary>
    /// Create.
    /// </summary>
    [NotNull]
    [ItemNotNull]
    public static CompensatedInputChannelDriver[] Create(
      [NotNull] Slot slot,
      ushort flattenedIndex,
      ushort count)
    {
      // The slot becomes the lock object of every driver created in this call.
      PriroraAssert.Assert(slot != null, "slot != null");

      // Consecutive channel numbers start at flattenedIndex, e.g. 8 and 4 give channels 8 to 11,
      // and count 0 returns an empty array. The ushort arguments keep the last number within int
      // range.
      var returnValue = Enumerable
        .Range(flattenedIndex, count)
        .Select(channelNumber => new CompensatedInputChannelDriver(slot, channelNumber))
        .ToArray();

      PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

      PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "One or more result entries are null.");
      return returnValue;
    }

    /// <summary>
    /// One trace source serves all instances and is returned by Trace.
    /// </summary>
    private static readonly SeverityTraceSource trace = new SeverityTraceSource(
      "SB_16_12.Driver.CompensatedInputChannelDriver");

    private IBuildsRenraTroDeviceParameters renratro_device_parameters_builder;
    private SwitchDeviceParameter micParameter;
    private SignalOverloadFlagDeviceParameter signalOverloadFlag;
    private LatchingFlagDeviceParameter signalOverloadLatchingFlag;
    private GainAdjustmentHandler micGainAdjustmentHandler;
    private GainAdjustmentHandler lineGainAdjustmentHandler;


    #region Construction and Destruction

    /// <summary>
    /// The channel number goes in as index with flattenedIndex fixed at 1. The compensated builder
    /// and the Rx style set up the channel's domains.
    /// </summary>
    private CompensatedInputChannelDriver(
      [NotNull] Slot lockObject,
      int index)
      : base(
        new CompensatedAudioChannelDomainsBuilder(
          lockObject,
          index: index,
          flattenedIndex: 1,
          ioStyle: RoutingAssignerArgs.IoStyle.Rx))
    {
    }


    #endregion

    #region AudioChannel

    protected override string ParameterNamePrefix
    {
      // If there is any concern about parameter names changing, move the
      // final '.' into another string constant defined in this class.
      get
      {
        return "SB_16_12.CompensatedAnalogueInput.";
      }
    }

    /// <summary>
    /// Returns the stored builder field; nothing is built per call.
    /// </summary>
    [NotNull]
    public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
    {
       return renratro_device_parameters_builder;
    }

    /// <summary>
    /// Always the local domain, regardless of slot or channel.
    /// </summary>
    public override DomainId? OwnershipDomainId
    {
      get
      {
        return DomainId.Local;
      }
    }

    #endregion

    #region Device Parameters

    /// <summary>
    /// Get-only with a default initialiser, so both keep that value for the object's lifetime.
    /// </summary>
    public override StringDeviceParameter NameParameter { get; } = default;
    public override StringDeviceParameter LabelParameter { get; } = default;

    public BoolDeviceParameter<bool> MicParameter
    {
      get
      {
        return micParameter;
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

    /// <summary>
    /// Both gain handlers must already be set. Each receives null as the first argument and the
    /// given line-mode parameter as the second, so mic and line gain follow the same mode.
    /// </summary>
    public void ConfigureGainMapModes(IntDeviceParameter LineModeParameter)
    {
      PriroraAssert.Assert(LineModeParameter != null);
      micGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, LineModeParameter);
      lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, LineModeParameter);
    }

    /// <summary>
    /// Each read allocates a fresh array holding the plain overload flag followed by the latching
    /// one.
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
