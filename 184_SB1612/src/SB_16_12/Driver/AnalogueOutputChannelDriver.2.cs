/*
 * Builds transmit-side analogue output channels. Create makes one driver per consecutive channel
 * number on a shared slot, and each is constructed over an AudioChannelDomainsBuilder with the Tx
 * I/O style. A driver supplies its parameter-name prefix, its stored RenraTro parameter builder
 * and a shared trace source. It implements snapshotting by forwarding to the generic helpers typed
 * on AnalogueOutputParameterId, with its parameter collection as SnapshotParameters.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
  /// <summary>
  /// Analogue Output channel driver.
  /// </summary>
  [PublicAPI]
  internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel, ISnapshottable<AnalogueOutputParameterId>
  {
    /// <summary>
    /// Create the Analogue Output channel drivers.
    /// </summary>
    /// <param name="slot"></param>
    /// <param name="flattenedIndex"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    [NotNull]
    [ItemNotNull]
    public static AnalogueOutputChannelDriver[] Create(
      [NotNull] Slot slot,
      ushort flattenedIndex,
      ushort count)
    {
      PriroraAssert.Assert(slot != null, "slot != null");

      // Range gives count consecutive numbers from flattenedIndex, e.g. 0 and 2 give channels 0
      // and 1, and count 0 yields an empty array. With ushort arguments the last number stays
      // within Range's int limit.
      var returnValue = Enumerable
        .Range(flattenedIndex, count)
        .Select(channelNumber => new AnalogueOutputChannelDriver(slot, channelNumber))
        .ToArray();

      // Range always yields exactly count items, so both checks hold once the slot assertion has
      // passed.
      PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

      PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");
      return returnValue;
    }

    /// <summary>
    /// Shared by all output drivers and returned by the Trace override.
    /// </summary>
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.AnalogueOutputChannelDriver");

    private IBuildsRenraTroDeviceParameters renratro_device_parameters_builder;
    private EnumeratedParametersCollection<AnalogueOutputParameterId> parameters_collection;

    #region Construction and Destruction

    /// <summary>
    /// Each driver gets its channel number as index, a constant flattenedIndex of 1, and the Tx
    /// style where the input drivers use Rx.
    /// </summary>
    private AnalogueOutputChannelDriver(
      [NotNull] Slot lockObject,
      int index)
      : base(
        new AudioChannelDomainsBuilder(
          lockObject,
          index: index,
          flattenedIndex: 1,
          ioStyle: RoutingAssignerArgs.IoStyle.Tx))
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
        return "SB_16_12.AnalogueOutput.";
      }
    }

    /// <summary>
    /// Returns the stored builder field rather than creating one.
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
    EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.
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
      // Forwards to the generic TakeSnapshot typed on AnalogueOutputParameterId and returns its
      // dictionary as is.
      return this.TakeSnapshot<AnalogueOutputParameterId>();
    }

    /// <summary>
    /// Apply snapshot.
    /// </summary>
    bool ISnapshottable.ApplySnapshot([NotNull] Snapshot snapshot)
    {
      // The boolean result comes straight from the generic ApplySnapshot.
      return this.ApplySnapshot<AnalogueOutputParameterId>(snapshot);
    }

    #endregion

    #region Device Parameters

    // Convenience constructs:-

    public override StringDeviceParameter NameParameter { get; } = default;
    /// <summary>
    /// The name and label overrides are get-only with a default initialiser, so neither changes
    /// after construction.
    /// </summary>
    public override StringDeviceParameter LabelParameter { get; } = default;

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
