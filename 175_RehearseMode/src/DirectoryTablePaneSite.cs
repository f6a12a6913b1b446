/*
 * Shows one LED that is on while at least one recorder slot has its rehearse flag set. The
 * constructor hooks the rehearse-change event of every slot already in DisconnectServer and
 * listens for recorders being attached and detached, adding or removing that hook on each slot as
 * it comes and goes. Every event ends in UpdateState, which rescans all slots and pushes the
 * result; input is ignored.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace RehearseMode
{
public sealed class DirectoryTablePaneSite : AssignerFunction
{
    internal DirectoryTablePaneSite()
        : base(
            "AnyRecorderInRehearseMode",
            AssignerRegularity.OnConnect,
            0,
            0,
            DisplayAs.Led,
            null,
            InputValidity.Mandatory,
            OutputValidity.Optional,
            DisplayUnits.Undefined,
            LedColourType.Red)
    {
        AddLegends(new string[] { "RM", "Any Rehearse Mode" });

        foreach (EmulatorFactoryPaneSite slot in DirectoryEventArgsPaneSite.DisconnectServer)
        {
            slot.firstVersion += OnRehearseModeChanged;
        }
        DirectoryEventArgsPaneSite.sessionPosition += OnRecorderAttached;
        DirectoryEventArgsPaneSite.idInstance += OnRecorderDetached;

        // Initial scan so the LED is correct before any event fires.
        UpdateState();
    }

    private void OnRecorderAttached(object sender, ActionEditorPaneSite e)
    {
        // Exceptions are traced and swallowed, so a failure with one recorder does not propagate
        // into the code raising the attach event.
        try
        {
            EmulatorFactoryPaneSite factory = e.RebuildNode;

            factory.firstVersion += OnRehearseModeChanged;

            UpdateState();
        }
        catch (Exception ex)
        {
            AddinStackPaneSite.sessionPosition.TraceEvent( TraceEventType.Error, 0,
                          "Error handling attachment of recorder: {0}", ex.Message);
        }
    }

    private void OnRecorderDetached(object sender, ActionEditorPaneSite e)
    {
        try
        {
            EmulatorFactoryPaneSite factory = e.RebuildNode;

            // Unhooks so later rehearse changes on this slot no longer trigger a rescan.
            factory.firstVersion -= OnRehearseModeChanged;

            UpdateState();
        }
        catch (Exception ex)
        {
            AddinStackPaneSite.sessionPosition.TraceEvent( TraceEventType.Error, 0,
                          "Error handling detachment of recorder: {0}", ex.Message);
        }
    }

    private void OnRehearseModeChanged(object sender, EventArgs e)
    {
        try
        {
            UpdateState();
        }
        catch (Exception ex)
        {
            AddinStackPaneSite.sessionPosition.TraceEvent( TraceEventType.Error, 0,
                          "Error handling Rehearse Mode change of recorder: {0}", ex.Message);
        }
    }

    /// <summary>
    /// Recomputed from all slots rather than from the event, so the result does not depend on which
    /// slot changed; Any over an empty collection gives false, turning the LED off.
    /// </summary>
    private void UpdateState()
    {
        anyInRehearse = DirectoryEventArgsPaneSite.DisconnectServer.Any(isInRehearse);

        this.SendToDisplays(new LedValueEventArgs(anyInRehearse ? LedStatus.On : LedStatus.Off,
                            LedColourType.Red, LedColourType.Red));
    }

    #region Assigner Function implementation

    protected override void Input(ValueEventArgs e)
    {
    }

    #endregion

    private bool anyInRehearse;

    private static Func<EmulatorFactoryPaneSite, bool> isInRehearse = slot => slot.ChangeMethod;
}
}
