/*
 * Publishes the list of selectable recorder numbers: 0 followed by the numbers from
 * AddinStackPaneSite.CloseConfig. The list is rebuilt at construction and whenever the given
 * monitor raises its change event, then sent to displays and to fontEnabled subscribers such as
 * EmulatorDesignerPaneSite. Rebuilds and reads lock on the list itself.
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
/// Provides a vector of available recorder numbers.
/// </summary>
public sealed class DriveSitePaneSite : AssignerFunction
{
    internal DriveSitePaneSite( DiskEditorPaneSite monitor )
    : base(
        "ValidRecorderNumbers",
        AssignerRegularity.OnConnect,
        0,
        0,
        DisplayAs.ListSelector,
        null,
        InputValidity.Mandatory,
        OutputValidity.Optional,
        DisplayUnits.Undefined,
        LedColourType.Red )
    {
        monitor.containerInstance += OnRecordersChanged;

        UpdateNumbers();
    }

    private void OnRecordersChanged( object sender, IntValueEventArgs e )
    {
        UpdateNumbers();
    }

    private void UpdateNumbers()
    {
        IntListValueEventArgs numbersArgs;
        lock( validNumbers )
        {
            validNumbers.Clear();
            // 0 always leads the list; for example CloseConfig values 1 and 2 give [0, 1, 2].
            // Duplicates from CloseConfig are kept.
            validNumbers.Add(0);
            validNumbers.AddRange( AddinStackPaneSite.CloseConfig );
            // The args get their own copy, so later rebuilds do not alter what was already sent.
            List<int> numbers = validNumbers.ToList();

            numbersArgs = new IntListValueEventArgs( numbers );
        }
        // Both notifications happen after the lock is released, so handlers run without holding
        // it.
        SendToDisplays( numbersArgs );
        RaiseValidNumbersChanged( numbersArgs );
    }

    /// <summary>
    /// Gets a vector of available recorder numbers.
    /// </summary>
    public IEnumerable<int> OpenMenuItem
    {
        get
        {
            lock( validNumbers )
            {
                // Returns a copy taken under the lock, so callers can enumerate it while the list
                // is updated.
                return validNumbers.ToList();
            }
        }
    }
    #region Assigner Function implementation

    protected override void Input(ValueEventArgs e)
    {
    }
    #endregion
    public event EventHandler<IntListValueEventArgs> fontEnabled;

    private void RaiseValidNumbersChanged( IntListValueEventArgs args )
    {
        // Copying the delegate first keeps the null check and the call on the same subscriber
        // list.
        var handler = fontEnabled;
        if( handler != null )
        {
            handler(this, args);
        }
    }

    private readonly List<int> validNumbers = new List<int>();
}
}
