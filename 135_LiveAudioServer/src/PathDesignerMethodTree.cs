/*
 * A generic integer function for one port and signal flow, whose value is exposed as a virtual tie
 * line count. Its permitted range runs from the highest routed VTL number (or 0) up to the
 * reported maximum permitted VTLs. Events from both reporters recompute that range. The
 * constructor registers the knob, showfile storage and no-grouping handlers and binds a port-mode
 * control whose display changes reset the value to zero. Hardware updates only raise CountChanged
 * for listeners.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace LiveAudioServer;

/// <summary>
/// This class is a generic function that represents the number of virtual tie lines
/// that are currently in use on port.
/// </summary>
public class PathDesignerMethodTree : IntRealGenericFunction, IProvidesBlacklightBridgeVirtualTieLineCount, IProvidesVirtualTieLineCount
{
    /// <summary>
    /// Lower bound used before the highest-routed reporter is consulted.
    /// </summary>
    private const ushort MinimumVtlCount = 0;

    private static readonly SeverityTraceSource TraceLog = new SeverityTraceSource("LiveAudioServer.PathDesignerMethodTree", SourceLevels.Information);

    private static readonly string[] FunctionNames = { "BVC", "BLIIB VTL count", "Blacklight II Bridge Virtual Tie Lines Count" };

    private readonly BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter;
    private readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlReporter;
    /// <summary>
    /// Cached bounds let UpdateMinMax skip SetGroupedMinMax when neither reporter value has
    /// changed.
    /// </summary>
    private uint currentMinimum;
    private uint currentMaximum;

    public PathDesignerMethodTree(int portNumber, SignalFlows signalFlow, BlacklightBridgeMaxPermittedVtlsReporter maxVtlsReporter, HighestRoutedBlacklightBridgeVtlNumberReporter highestVtlReporter)
        : base(new RealValueEventArgs(), MinimumVtlCount, maxVtlsReporter.MaximumVtls, double.NaN, double.NaN)
    {
        TraceLog.TraceEvent(TraceEventType.Verbose, 0, string.Format("Creating function for blacklight port {0} with VTL count min {1} and max {2}", portNumber, MinimumVtlCount, maxVtlsReporter.MaximumVtls));
        maxPermittedVtlsReporter = maxVtlsReporter;
        highestRoutedVtlReporter = highestVtlReporter;
        currentMinimum = MinimumVtlCount;
        currentMaximum = maxVtlsReporter.MaximumVtls;

        // The id encodes direction and port, so each port and flow pair gets a distinct function.
        FunctionId functionId = CreateFunctionId(portNumber, signalFlow);
        SetFunctions(
            new KnobGenericAssignerFunction(functionId, DisplayAs.Integer, FunctionNames, this, false, default(ScaleType), double.NaN, double.NaN, 1d, DisplayUnits.None, default(KnobGenericAssignerFunction.LinkBehaviour), false),
            new ShowfileStorageGenericStorage(this, default(GenericStorageProjectItemType)),
            new NoGenericGrouping(this));

        // Subscriptions are made before the forced update, so a change during construction is
        // still picked up by a later event.
        maxPermittedVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;
        highestRoutedVtlReporter.NumberOfHighestRoutedVtlChanged += OnNumberOfHighestRoutedVtlChanged;
        // Forced because the cache already holds 0 and the maximum; an unforced call would return
        // early when nothing is routed.
        UpdateMinMax(true);
        AssignPortModeControl(portNumber, signalFlow);
    }

    public event EventHandler CountChanged;

    /// <summary>
    /// Gets the BlacklightPortNumber.
    /// </summary>
    public int BlacklightPortNumber { get => GenericAssignerFunction.Regular; }

    /// <summary>
    /// Gets the Count.
    /// </summary>
    ushort IProvidesVirtualTieLineCount.Count { get => (ushort)CurrentIntValue; }

    protected void OnCountChanged()
    {
        CountChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Hardware updates are surfaced as a CountChanged notification rather than driven here.
    /// </summary>
    protected override void UpdateHardware()
    {
        TraceLog.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateHardware received for port {0}", BlacklightPortNumber));
        OnCountChanged();
    }

    private void AssignPortModeControl(int portNumber, SignalFlows signalFlow)
    {
        // The control name is prefixed with the signal flow text, so input and output functions on
        // one port get separate controls.
        AutoEventAssignerControl portModeControl = new AutoEventAssignerControl(signalFlow.ToString() + "VtlGenFuncBlacklightPortModeControl", AssignerRegularity.BlacklightPort, portNumber, 0);
        portModeControl.DisplayChanged += OnPortModeDisplayChanged;
        Assigner.TheAssigner.AssignByName(portModeControl, "ConfiguredBlacklightPortMode", AssignerRegularity.BlacklightPort, portNumber, 0, AssignerFunctionLocation.Console);
    }

    private void UpdateMinMax(bool force)
    {
        // A null highest routed VTL gives a minimum of 0. For example, highest routed 12 and
        // maximum 64 set the range to 12..64.
        ushort minimum = highestRoutedVtlReporter.NumberOfHighestRoutedVtl ?? 0;
        uint maximum = maxPermittedVtlsReporter.MaximumVtls;
        bool changed = false;

        if (currentMinimum != minimum)
        {
            currentMinimum = minimum;
            changed = true;
        }

        if (currentMaximum != maximum)
        {
            currentMaximum = maximum;
            changed = true;
        }

        // An unforced call with unchanged bounds does nothing.
        if (!force && !changed)
        {
            return;
        }

        TraceLog.TraceEvent(TraceEventType.Verbose, 0, string.Format("Setting grouped min max for VTL to {0} and {1} (value: {2}).", currentMinimum, currentMaximum, CurrentIntValue));
        SetGroupedMinMax(currentMinimum, currentMaximum, null, null);
    }

    private static FunctionId CreateFunctionId(int portNumber, SignalFlows signalFlow)
    {
        // Flows whose low bit is set are named Output, and all others Input.
        string direction = ((int)signalFlow & 1) == 1 ? "Output" : "Input";
        return new FunctionId(direction + "BlacklightBridgeVirtualTieLineCount", AssignerRegularity.BlacklightPort, portNumber, 0);
    }

    private void OnMaximumVtlsChanged(object sender, EventArgs e)
    {
        UpdateMinMax(false);
    }

    private void OnNumberOfHighestRoutedVtlChanged(object sender, EventArgs e)
    {
        UpdateMinMax(false);
    }

    private void OnPortModeDisplayChanged(object sender, EventArgs e)
    {
        // Only port-mode enum arguments reset the count to 0; other display changes are ignored.
        if (e is EnumValueEventArgs<BlacklightPortMode>)
        {
            RealValueEventArgs resetValue = new RealValueEventArgs(0d);
            SetValue(resetValue, false, default(FunctionNewValueOrigin));
        }
    }
}
