/*
 * Provides the per-channel driver for a stage box analogue input, as a set of device parameters
 * and handlers exposed through several driver interfaces. The static factory creates one instance
 * per channel number, all on a shared slot. Callers read parameters through properties and
 * explicit interface members. Some of these pick a parameter from the current input mode at read
 * time. Snapshots go through the generic snapshotting extensions, keyed by
 * AnalogueInputParameterId, and Dispose releases the held handlers before the base class cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver;
/// <summary>
/// DriveConverter for a Dante stage box analogue input.
/// </summary>
internal sealed class ConfigInfoDriveConverter : LineServiceDriveConverter, IOwnable, PluginOptionsDriveConverter, ISnapshottable<AnalogueInputParameterId>, ISnapshottable
{
    private IBuildsRenraTroDeviceParameters parametersBuilder;
    private SwitchDeviceParameter padSwitchParameter;
    private AnalogueInputModeDeviceParameter inputModeParameter;
    private SignalOverloadFlagDeviceParameter signalOverloadParameter;
    private LatchingFlagDeviceParameter latchingFlagParameter;
    /// <summary>
    /// The mic and line reset parameters form a pair, one per input mode; CloneProcessAndAddCommand
    /// returns one of them based on the current mode, and CloneMenuAndAddCommand returns both.
    /// </summary>
    private ResetGainCompensationDeviceParameter micGainResetParameter;
    private ResetGainCompensationDeviceParameter lineGainResetParameter;
    private GainAdjustmentHandler gainAdjustmentHandler;
    /// <summary>
    /// Both disposables are released in Dispose, primary before secondary.
    /// </summary>
    private IDisposable secondaryDisposable;
    private IDisposable primaryDisposable;
    private AutoPadReadOnlyHandler autoPadReadOnlyHandler;
    private LocalOwnershipEnforcer ownershipEnforcer;
    /// <summary>
    /// Returned by the explicit SnapshotParameters member, so it is the collection the typed
    /// snapshot interface exposes.
    /// </summary>
    private EnumeratedParametersCollection<AnalogueInputParameterId> snapshotParameters;
    private StringDeviceParameter defaultNameParameter;
    private StringDeviceParameter nameParameter;
    private GainDeviceParameter gainParameter;
    private GainDeviceParameter lineGainParameter;
    private CompensatedGainDeviceParameter micGainCompensationPointParameter;
    private SwitchDeviceParameter padParameter;
    private SwitchDeviceParameter autoPadParameter;

    #region Implementation of DriveConverter
    /// <summary>
    /// Get the current device parameters.
    /// </summary>
    /// <returns>an object that implements the IBuildsRenraTroDeviceParameters interface.</returns>
    public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
    {
        return parametersBuilder;
    }

    #endregion

    #region Implementation of ISnapshottable<AnalogueInputParameterId>

    EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.SnapshotParameters => snapshotParameters;

    Dictionary<object, object> ISnapshottable.TakeSnapshot()
    {
        // The non-generic interface call is served by the generic extension with the type argument
        // fixed to AnalogueInputParameterId, passing this instance as the snapshottable source.
        return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<AnalogueInputParameterId>(this);
    }

    bool ISnapshottable.ApplySnapshot(Snapshot buffer)
    {
        // Returns the extension's result unchanged, so the caller gets its success flag for the
        // given buffer.
        return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<AnalogueInputParameterId>(this, buffer);
    }

    #endregion

    /// <summary>
    /// Static, so one trace source is shared by every instance and returned by the Trace override.
    /// </summary>
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver");

    /// <summary>
    /// The parameters are unsigned 16-bit values, so the start can't be negative. The largest start
    /// plus count, 65535 + 65535, still fits in the int range that Enumerable.Range needs.
    /// </summary>
    public static ConfigInfoDriveConverter[] CheckBookmarkAndAddCommand(Slot slot, ushort reserved, ushort count)
    {
        PriroraAssert.Assert(slot != null, "slot != null");

        // Channel numbers start at the given first index, so 1 and count 4 give channels 1, 2, 3
        // and 4, each built on the same slot. A count of 0 gives an empty array.
        var returnValue = Enumerable.Range(reserved, count).Select(index => new ConfigInfoDriveConverter(slot, index)).ToArray();

        // Asserts that the projection kept one entry per requested channel and that no entry is
        // null.
        PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
        PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, item => item != null), "One or more result entries are null.");

        return returnValue;
    }

    /// <summary>
    /// Construct an instance for the given slot.
    /// </summary>
    /// <param name="slot">the slot the input belongs to.</param>
    /// <param name="channelNumber">number to create the device parameters and data entities with.</param>
    private ConfigInfoDriveConverter(Slot slot, int channelNumber) : base(slot, channelNumber)
    {
    }

    #region Overrides of LineServiceDriveConverter

    protected override string ParameterNamePrefix => "DanteStageBox.AnalogueInput.";

    #endregion

    #region Implementation of PluginOptionsDriveConverter

    /// <summary>
    /// Gets default name parameter.
    /// </summary>
    public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;

    /// <summary>
    /// Gets name parameter.
    /// </summary>
    public override StringDeviceParameter NameParameter => nameParameter;

    /// <summary>
    /// The gain parameter is reachable only through the interface name, not as a public member of
    /// this class.
    /// </summary>
    GainDeviceParameter PluginOptionsDriveConverter.ResolveConnectionAndAddCommand => gainParameter;

    /// <summary>
    /// Gets or sets the line gain parameter.
    /// </summary>
    internal GainDeviceParameter LineGainParameter { get => lineGainParameter; private set => lineGainParameter = value; }

    /// <summary>
    /// Gets the pad parameter.
    /// </summary>
    public BoolDeviceParameter<bool> SortPaneAndAddCommand => padSwitchParameter;

    /// <summary>
    /// Gets the input mode parameter.
    /// </summary>
    public EnumDeviceParameter<AnalogueInputMode> SearchDirectoryAndAddCommand => inputModeParameter;

    /// <summary>
    /// Gets the gain adjustment handlers.
    /// </summary>
    IEnumerable<GainAdjustmentHandler> PluginOptionsDriveConverter.ChangeContextAndAddCommand
    {
        get
        {
            // As an iterator, the body runs only when enumerated, so each enumeration yields
            // exactly one item: the handler field's value at that moment.
            yield return gainAdjustmentHandler;
        }
    }

    /// <summary>
    /// The empty body means the passed switch parameter is ignored and the call has no effect on
    /// this input.
    /// </summary>
    void PluginOptionsDriveConverter.ShowTreeNodeAndAddCommand(SwitchDeviceParameter parameter)
    {
    }

    #endregion

    #region Properties

    private CompensatedGainDeviceParameter MicGainCompensationPointParameter { get => micGainCompensationPointParameter; set => micGainCompensationPointParameter = value; }

    private SwitchDeviceParameter PadParameter { get => padParameter; set => padParameter = value; }

    private SwitchDeviceParameter AutoPadParameter { get => autoPadParameter; set => autoPadParameter = value; }

    public ResetGainCompensationDeviceParameter CloneProcessAndAddCommand
    {
        get
        {
            // The choice is remade on each read from the current mode value: Mic gives the mic
            // reset parameter, and any other mode value gives the line reset parameter.
            var result = ((AnalogueInputMode)((DeviceParameter)inputModeParameter).Value == AnalogueInputMode.Mic) ? micGainResetParameter : lineGainResetParameter;

            PriroraAssert.Assert(result != null);

            return result;
        }
    }

    public IEnumerable<BoolDeviceParameter<bool>> EnableProjectAndAddCommand
    {
        get
        {
            // A new two-element array is built on each call, with the overload flag first and the
            // latching flag second.
            return new BoolDeviceParameter<bool>[] { signalOverloadParameter, latchingFlagParameter };
        }
    }

    public IEnumerable<BoolDeviceParameter<bool>> CloneMenuAndAddCommand
    {
        get
        {
            // A new array on each call, with the mic reset parameter first and the line reset
            // parameter second.
            return new BoolDeviceParameter<bool> [] { micGainResetParameter, lineGainResetParameter };
        }
    }

    #endregion

    #region Implementation of SeverityTracedBase

    /// <summary>
    /// Interface to the severity tracing mechanism.
    /// </summary>
    public override SeverityTraceSource Trace => trace;

    #endregion

    #region Implementation of IOwnable

    /// <summary>
    /// Ownership is forwarded to the enforcer, so this member reads through that field.
    /// </summary>
    IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

    #endregion

    #region Overrides of HardwareObject
    protected override void Dispose(bool disposing)
    {
        // The finally block makes base.Dispose run even if one of the releases throws. Releases
        // after the throwing one in the sequence are then skipped.
        try
        {
            if (disposing)
            {
                // Held handlers are released only on the disposing path, in this order: auto-pad
                // handler, primary, secondary, ownership enforcer, gain adjustment handler.
                autoPadReadOnlyHandler.Dispose();
                primaryDisposable.Dispose();
                secondaryDisposable.Dispose();
                ownershipEnforcer.Dispose();
                gainAdjustmentHandler.Dispose();
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }
    #endregion

}
