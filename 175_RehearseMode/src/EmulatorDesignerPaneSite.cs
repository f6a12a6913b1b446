/*
 * Publishes the recorder numbers that are valid but not yet taken by any slot. It recomputes
 * whenever the slot collection changes or the given DriveSitePaneSite announces a new valid list,
 * reading that list through OpenMenuItem and subtracting every slot's DisableNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace RehearseMode
{
/// <summary>
/// Provides a vector of valid recorder numbers not yet used by a recorder slot.
/// </summary>
internal sealed class EmulatorDesignerPaneSite : AssignerFunction
{
    public EmulatorDesignerPaneSite(DriveSitePaneSite recorders)
        : base(
            "AvailableRecorderNumbers",
            AssignerRegularity.OnConnect,
            0,
            0,
            DisplayAs.ListSelector,
            null,
            InputValidity.Mandatory,
            OutputValidity.Optional,
            DisplayUnits.Undefined,
            LedColourType.Red)
    {
        validNumbers = recorders;
        DirectoryEventArgsPaneSite.containerInstance += OnSlotsChanged;
        recorders.fontEnabled += OnValidNumbersChanged;

        UpdateNumbers();
    }

    private void OnSlotsChanged(object sender, EventArgs e)
    {
        UpdateNumbers();
    }

    /// <summary>
    /// The passed list is ignored; UpdateNumbers re-reads OpenMenuItem.
    /// </summary>
    private void OnValidNumbersChanged(object sender, IntListValueEventArgs e)
    {
        UpdateNumbers();
    }

    private void UpdateNumbers()
    {
        IEnumerable<int> numberItems = validNumbers.OpenMenuItem;
        IEnumerable<int> assignedItems = DirectoryEventArgsPaneSite.AttachContext.Select(slotNumber);
        // Except removes every assigned number and also drops duplicates, keeping the order of the
        // valid list; for example valid [0, 1, 2, 3] with slots on 1 and 3 gives [0, 2]. A slot
        // set to 0 removes 0 as well.
        List<int> availableItems = numberItems.Except(assignedItems).ToList();
        SendToDisplays(new IntListValueEventArgs(availableItems));
    }

    #region Assigner Function implementation

    protected override void Input(ValueEventArgs e)
    {
    }

    private static Func<EmulatorFactoryPaneSite, int> slotNumber = slot => slot.DisableNode;
    #endregion

    private readonly DriveSitePaneSite validNumbers;
}
}
