using System;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter;

/// <summary>
/// GPO driver for the SyncCardAdapter device instances.
/// Controls driving of the device Sync card GPO outputs.
/// </summary>
internal sealed class OutputsDriver : OutputDriverBase
{
    /// <summary>
    /// The SyncCardAdapter instance.
    /// </summary>
    private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter;

    /// <summary>
    /// Creates a <see cref="OutputsDriver"/> instance.
    /// </summary>
    /// <param name="adapter">The SyncCardAdapter the driver belongs to.</param>
    public OutputsDriver(PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
        : base(GpoStatesCapacity)
    {
        // The adapter is held for the driver's lifetime and dereferenced on every update, so it
        // must be non-null here.
        PriroraAssert.Assert(adapter != null);

        syncCardAdapter = adapter;
    }

    /// <inheritdoc />
    public override int Index => GpoDriverIndex;

    /// <summary>
    /// Updates the SyncCardAdapter sync card GPO states
    /// with the most up-to-date requested GPO driver states.
    /// </summary>
    protected override void UpdateHardware()
    {
        traceSource.TraceInformation($"Updating Sync card GPO states with {States}");

        // Recorded before the send so PrintDetails reflects this update even when no card is
        // present.
        lastSentStates = States;
        // The null-conditional call skips sending when no card is attached, but lastSentStates is
        // still updated, so it records the last states requested rather than the last states a
        // card received.
        syncCardAdapter.SyncCard?.SendGpiOutputStates(lastSentStates);
    }

    /// <summary>
    /// Writes debug details to the console.
    /// </summary>
    /// <param name="prefix">Details header.</param>
    public void PrintDetails(string prefix)
    {
        Console.WriteLine($"{prefix}Index: {Index}");
        Console.WriteLine($"{prefix}Route name: {RouteName}");
        Console.WriteLine($"{prefix}Routing point: {RoutingPoint}");
        // lastSentStates stays null until the first UpdateHardware call, hence the fallback text.
        Console.WriteLine($"{prefix}Last sent states: {lastSentStates?.ToString() ?? "Nothing sent"}");
        Console.WriteLine($"{prefix}States: {this}");
    }

    /// <summary>
    /// Client SyncCard GPO capacity.
    /// </summary>
    public const int GpoStatesCapacity = 12;

    /// <summary>
    /// Last state sent to the SyncCard device instance.
    /// </summary>
    private GpioCollection lastSentStates;

    /// <summary>
    /// GPO driver index.
    /// </summary>
    private const int GpoDriverIndex = 1;
    
    #region Severity tracing

    /// <summary>
    /// Log trace source.
    /// </summary>
    private static readonly SeverityTraceSource traceSource =
        new("SyncCardAdapterLib.Gpio.OutputsDriver", SourceLevels.Information);

    #endregion
}
