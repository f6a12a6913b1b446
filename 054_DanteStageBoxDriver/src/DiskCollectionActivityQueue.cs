/*
 * Represents the analogue inputs of a slot as channel objects, each exposing its device parameters
 * through properties and explicit interface members. OpenQueueAndFindStore is the only way to
 * create instances: it builds one per channel, numbered from 1, all tied to the same slot. The
 * non-generic snapshot members forward to the generic view keyed by AnalogueInputParameterId.
 * SelectToolbarAndFindStore reads the current input mode to pick between the mic and line reset
 * parameters. Dispose releases the handlers and subscriptions, and base disposal runs even if one
 * of those releases throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Logging;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.SolteRen;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Internal;
using PRIRORA.TempestDante.IODevice.Network;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib.Containers;


namespace PRIRORA.DanteStageBox.Driver
{
  /// <summary>
  ///   Driver for a single slot channel.
  /// </summary>
  internal sealed class DiskCollectionActivityQueue : ActionTreeActivityQueue, IOwnable, CommandConverterActivityQueue,
                                                      ISnapshottable< AnalogueInputParameterId>, ISnapshottable
  {
    #region Construction and destruction

    /// <summary>
    /// The constructor is private, so instances come only from OpenQueueAndFindStore; the slot and
    /// channel number are passed to the base class.
    /// </summary>
    private DiskCollectionActivityQueue (Slot slot, int channelNumber) : base (slot, channelNumber) {}

    /// <summary>
    /// Every instance shares this single trace source, which the Trace override returns.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource
      ("DanteStageBox.Driver.UncompensatedInputChannelDriver");

    /// <summary>
    ///   Creates <paramref name="count" /> channel drivers, numbered from 1, linked to <paramref name="slot" />.
    /// </summary>
    public static DiskCollectionActivityQueue[] OpenQueueAndFindStore (Slot slot, ushort channelBase,
                                                                       ushort count)
    {
      // With a count of 0, Range yields nothing and the result is an empty array, which still
      // passes the length check below.
      PriroraAssert.Assert (slot != null, "slot != null");
      // For example, a count of 3 creates channels 1, 2 and 3 at array indexes 0, 1 and 2.
      var drivers = Enumerable.Range (1, count)
                         .Select (delegate (int channelNumber) {
                                    return new DiskCollectionActivityQueue (slot, channelNumber);
                                  })
                         .ToArray ();

      PriroraAssert.Assert (drivers.Length == count, "returnValue.Length == count");
      // FxCop reports this assertion always succeeds. In fact it doesn't, as the result array may contain null entries.
      PriroraAssert.Assert (PriroraAssert.ForAll (drivers, delegate (DiskCollectionActivityQueue driver) { return driver != null; }),
                        "One or more result entries are null.");
      // Callers index from 0, while channel numbers start at 1, so drivers[i] holds channel i + 1.
      return drivers;
    }

    #endregion

    protected override string ParameterNamePrefix
    {
      get { return "DanteStageBox.AnalogueInput."; }
    }

    public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder ()
    {
      return parametersBuilder;
    }

    /// <summary>
    /// The generic snapshot view reads this collection; the two non-generic members below are
    /// routed through that view.
    /// </summary>
    EnumeratedParametersCollection< AnalogueInputParameterId> ISnapshottable< AnalogueInputParameterId>.SnapshotParameters
    {
      get { return snapshotParameters; }
    }

    Dictionary< object, object> ISnapshottable.TakeSnapshot ()
    {
      // Explicit implementations are reachable only through their interface type, so the cast is
      // what selects the generic TakeSnapshot.
      return ((ISnapshottable< AnalogueInputParameterId>) this).TakeSnapshot ();
    }

    bool ISnapshottable.ApplySnapshot (Snapshot snapshot)
    {
      return ((ISnapshottable< AnalogueInputParameterId>) this).ApplySnapshot (snapshot);
    }

    public override StringDeviceParameter DefaultNameParameter
    {
      get { return defaultNameParameter; }
    }

    public override StringDeviceParameter NameParameter
    {
      get { return nameParameter; }
    }

    /// <summary>
    /// This gain parameter is visible only when the object is used as a
    /// CommandConverterActivityQueue.
    /// </summary>
    GainDeviceParameter CommandConverterActivityQueue.AddEditorAndFindStore
    {
      get { return gainParameter; }
    }

    internal GainDeviceParameter LineGainParameter
    {
      get { return lineGainParameter; }
      private set { lineGainParameter = value; }
    }

    public BoolDeviceParameter< bool> SaveTextFileAndFindStore
    {
      get { return switchParameter; }
    }

    public EnumDeviceParameter< AnalogueInputMode> SplitLineAndFindStore
    {
      get { return inputModeParameter; }
    }

    IEnumerable< GainAdjustmentHandler> CommandConverterActivityQueue.ExtractDeploymentAndFindStore
    {
      get
      {
        // The iterator yields exactly one element, and the field is read when enumeration starts,
        // not when the property is read.
        yield return gainAdjustmentHandler;
      }
    }

    /// <summary>
    /// Does nothing with the given parameter.
    /// </summary>
    void CommandConverterActivityQueue.TestTextFileAndFindStore (SwitchDeviceParameter parameter) {}

    private CompensatedGainDeviceParameter MicGainCompensationPointParameter
    {
      get { return micGainCompensationPointParameter; }
      set { micGainCompensationPointParameter = value; }
    }

    private SwitchDeviceParameter PadParameter
    {
      get { return padParameter; }
      set { padParameter = value; }
    }

    private SwitchDeviceParameter AutoPadParameter
    {
      get { return autoPadParameter; }
      set { autoPadParameter = value; }
    }

    public ResetGainCompensationDeviceParameter SelectToolbarAndFindStore
    {
      get
      {
        // For example, if the mode is AnalogueMic the mic reset parameter is chosen; any other
        // mode value selects the line reset parameter.
        var resetParameter = SplitLineAndFindStore.Value == AnalogueInputMode.AnalogueMic
                  ? micResetGainCompensationParameter
                  : lineResetGainCompensationParameter;
        // Asserts that the parameter chosen for the current mode has been assigned.
        PriroraAssert.Assert (resetParameter != null);
        return resetParameter;
      }
    }

    public IEnumerable< BoolDeviceParameter< bool>> FreeDirectoryAndFindStore
    {
      // A new array is built on each read, with the overload flag first and then the latching
      // flag.
      get { return new BoolDeviceParameter< bool>[] {signalOverloadParameter, latchingFlagParameter}; }
    }

    public IEnumerable< BoolDeviceParameter< bool>> GenerateDeploymentAndFindStore
    {
      // Unlike SelectToolbarAndFindStore, this returns both reset parameters whatever the current
      // mode.
      get { return new BoolDeviceParameter< bool>[] {micResetGainCompensationParameter, lineResetGainCompensationParameter}; }
    }

    public override SeverityTraceSource Trace
    {
      get { return traceSource; }
    }

    IOwnershipContext IOwnable.OwnershipContext
    {
      // Ownership queries are answered by the local enforcer held in ownershipEnforcer.
      get { return ownershipEnforcer.OwnershipContext; }
    }

    protected override void Dispose (bool disposing)
    {
      // The finally block makes sure base.Dispose runs even if one of the managed releases throws.
      try
      {
        // Free other state (managed objects).
        if (disposing)
        {
          ((HardwareObject) autoPadReadOnlyHandler).Dispose ();
          // The second subscription is released before the first, after the auto-pad handler and
          // before the enforcer and gain handler.
          secondSubscription.Dispose ();
          firstSubscription.Dispose ();
          ((HardwareObject) ownershipEnforcer).Dispose ();
          ((HardwareObject) gainAdjustmentHandler).Dispose ();
        }
      }
      finally
      {
        base.Dispose (disposing);
      }
    }


    private IDisposable firstSubscription;
    private IBuildsRenraTroDeviceParameters parametersBuilder;
    private IDisposable secondSubscription;
    private AutoPadReadOnlyHandler autoPadReadOnlyHandler;

    /// <summary>
    /// Keyed by AnalogueInputParameterId, this is the collection that both the generic and
    /// non-generic snapshot paths use.
    /// </summary>
    private EnumeratedParametersCollection< AnalogueInputParameterId> snapshotParameters;

    private GainAdjustmentHandler gainAdjustmentHandler;
    private LocalOwnershipEnforcer ownershipEnforcer;
    private StringDeviceParameter defaultNameParameter, nameParameter;
    private SwitchDeviceParameter switchParameter;
    private AnalogueInputModeDeviceParameter inputModeParameter;
    private GainDeviceParameter gainParameter, lineGainParameter;
    private SignalOverloadFlagDeviceParameter signalOverloadParameter;
    private LatchingFlagDeviceParameter latchingFlagParameter;
    /// <summary>
    /// Only one of these two is returned by SelectToolbarAndFindStore, depending on the input mode.
    /// </summary>
    private ResetGainCompensationDeviceParameter micResetGainCompensationParameter, lineResetGainCompensationParameter;
    private CompensatedGainDeviceParameter micGainCompensationPointParameter;
    private SwitchDeviceParameter padParameter, autoPadParameter;
  }
}
