/*
 * Drives one red LED function that shows and sets the rehearse state of the recorder slot whose
 * recorder number equals this function's index. At construction and whenever the slot collection
 * raises its change event, FindSlot picks the matching slot, and the ClearTemplate setter moves
 * the rehearse and name handlers onto it, sets validity and refreshes the LED and the second
 * legend. Switch input then toggles or forces the slot's ChangeMethod flag, and the slot's change
 * event echoes the new state back to the displays. All reads and writes of the bound slot go
 * through slotLock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;

namespace RehearseMode
{
/// <summary>
/// Provides the rehearse engaged function for the RecorderSlot atom.
/// </summary>
internal class ConnectionFactoryPaneSite : DisableableAssignerFunction
{
    /// <summary>
    /// The index becomes both the function id's Index and the recorder number matched against each
    /// slot's DisableNode.
    /// </summary>
    public ConnectionFactoryPaneSite( int index )
        : base(
        CreateId(index),
        DisplayAs.Led,
        offValue,
        InputValidity.Mandatory,
        OutputValidity.Mandatory,
        DisplayUnits.Undefined,
        LedColourType.Red )
    {
        // Rebinding happens when slots change; the slot that exists now is bound at construction.
        DirectoryEventArgsPaneSite.containerInstance += OnSlotsChanged;

        // Legends are added before FindSlot so that the legend at SlotLegendIndex exists when
        // binding a slot replaces it.
        AddLegends( GetLegends().ToArray() );
        FindSlot();
    }

    /// <summary>
    /// Shared initial output: LED off, red for both colour arguments.
    /// </summary>
    private static readonly LedValueEventArgs offValue = new LedValueEventArgs( LedStatus.Off, LedColourType.Red, LedColourType.Red );

    public const string filterPosition = "RecorderSlotRehearseEngaged";

    private static FunctionId CreateId( int index )
    {
        return new FunctionId( filterPosition, AssignerRegularity.OnConnect, 0, index );
    }

    /// <summary>
    /// Returns the instance ordinal.
    /// </summary>
    public int CloneControl
    {
        get
        {
            return Id.Index;
        }
    }

    /// <summary>
    /// Gets or sets an EmulatorFactoryPaneSite object.
    /// </summary>
    public EmulatorFactoryPaneSite ClearTemplate
    {
        get
        {
            lock( slotLock )
            {
                return slot;
            }
        }
        // Handlers leave the old slot before joining the new one, so at most one slot's events
        // reach this instance. Assigning the slot already bound returns at once, refreshing
        // nothing. A null value marks the function invalid; a non-null one marks it valid and
        // pushes its current rehearse state.
        private set
        {
            lock( slotLock )
            {
                if( slot == value )
                {
                    return;
                }
                if( slot != null )
                {
                    // remove handlers from old EmulatorFactoryPaneSite
                    slot.firstVersion -= OnRehearseModeChanged;
                    slot.nameLength -= OnSlotNameChanged;
                }
                slot = value;
                if( slot == null )
                {
                    SetValidity( false );
                }
                else
                {
                    // add handlers to new EmulatorFactoryPaneSite
                    slot.firstVersion += OnRehearseModeChanged;
                    slot.nameLength += OnSlotNameChanged;
                    SetValidity( true );

                    ShowRehearseState( slot );
                }
            }
            // Reached only when the slot actually changed, since the early return leaves the whole
            // setter; runs after the lock is released.
            UpdateLegend();
        }
    }

    /// <summary>
    /// Yields two legends: the bare index, then the slot legend at SlotLegendIndex; for example
    /// index 3 bound to a slot named Main gives "3" and "3 (Main)".
    /// </summary>
    private IEnumerable<string> GetLegends()
    {
        yield return CloneControl.ToString( CultureInfo.InvariantCulture );

        yield return GetSlotLegend();
    }

    /// <summary>
    /// With no slot bound the legend is just the index, e.g. "3".
    /// </summary>
    private string GetSlotLegend()
    {
        string legend = CloneControl.ToString( CultureInfo.InvariantCulture );
        lock( slotLock )
        {
            EmulatorFactoryPaneSite current = slot;
            if( current != null )
            {
                var name = current.UnregisterProcess;
                legend += string.Format( " ({0})", name );
            }
        }
        return legend;
    }

    private void ShowRehearseState( EmulatorFactoryPaneSite recorderSlot )
    {
        // ChangeMethod true lights the LED, false turns it off.
        this.SendToDisplays( new LedValueEventArgs( recorderSlot.ChangeMethod ? LedStatus.On : LedStatus.Off, LedColourType.Red, LedColourType.Red ) );
    }

    private void FindSlot()
    {
        // slots have changed: find the EmulatorFactoryPaneSite for our current recorder number
        ClearTemplate = DirectoryEventArgsPaneSite.AttachContext.FirstOrDefault( MatchesRecorderNumber );
    }

    /// <summary>
    /// Non-switch input is ignored; Push toggles, SignalOn and SignalOff force the state, other
    /// switch values do nothing, and all of them do nothing while no slot is bound.
    /// </summary>
    protected override void Input( ValueEventArgs e )
    {
        SwitchValueEventArgs switchEvent = e as SwitchValueEventArgs;
        if( switchEvent == null )
        {
            return;
        }
        switch( switchEvent.SwitchValue )
        {
            case SwitchEventType.Push:
                {
                    ToggleRehearse();
                    break;
                }
            case SwitchEventType.SignalOn:
                {
                    SetRehearse( true );
                    break;
                }
            case SwitchEventType.SignalOff:
                {
                    SetRehearse( false );
                    break;
                }
        }
    }

    private void SetRehearse( bool engaged )
    {
        lock( slotLock )
        {
            if( slot != null )
            {
                slot.ChangeMethod = engaged;
            }
        }
    }

    private void ToggleRehearse()
    {
        lock( slotLock )
        {
            if( slot != null )
            {
                // Read and write happen under one lock so two toggles through this instance cannot
                // both read the same old value.
                slot.ChangeMethod = !slot.ChangeMethod;
            }
        }
    }

    private void UpdateLegend()
    {
        ReplaceLegend( GetSlotLegend(), SlotLegendIndex );
    }

    private void OnSlotsChanged( object sender, EventArgs e )
    {
        FindSlot(); // slots have changed: find the recorder slot function for our recorder number
    }

    /// <summary>
    /// The event args are ignored; the flag is re-read from the slot so the LED matches its current
    /// state.
    /// </summary>
    private void OnRehearseModeChanged( object sender, BoolValueEventArgs e )
    {
        lock( slotLock )
        {
            if( slot != null )
            {
                ShowRehearseState( slot );
            }
        }
    }

    private void OnSlotNameChanged( object sender, EventArgs e )
    {
        UpdateLegend();
    }

    /// <summary>
    /// Match criterion used by FindSlot: the slot's DisableNode equals this function's index.
    /// </summary>
    private bool MatchesRecorderNumber( EmulatorFactoryPaneSite candidate )
    {
        return ( candidate.DisableNode == CloneControl );
    }

    private EmulatorFactoryPaneSite slot;
    private readonly object slotLock = new object();
    /// <summary>
    /// Position of the slot legend in the list built by GetLegends.
    /// </summary>
    private const int SlotLegendIndex = 1;
}
}
