using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;

namespace RehearseMode
{
/// <summary>
/// Provides auxiliary functions for the RecorderSlot atom.
/// </summary>
public class GroupSetPaneSite : DiskFactory
{
    public GroupSetPaneSite( FunctionId id )
        : base( new BoolValueEventArgs( DefaultValue ) )
    {
        UnregisterTextFile(
            new NetworkToken( id, legends, this ),
            new StoreTree ( this, GenericStorageProjectItemType.Emulator  ),
            new XmlFileSet ( this ) );

        GenericAssignerFunction.SetInputValidity(InputValidity.Mandatory);
    }

    /// <summary>
    /// Gets or sets the recorder slot whose rehearse mode is controlled by this function
    /// </summary>
    public EmulatorFactoryPaneSite GenerateDeployment
    {
        get
        {
            lock( slotLock )
            {
                return slot;
            }
        }
        set
        {
            lock( slotLock )
            {
                // Assigning the same slot again returns early so the handler is not subscribed
                // twice.
                if( slot == value )
                {
                    return;
                }
                if( slot != null )
                {
                    // disconnect from old recorder slot
                    slot.firstVersion -= OnRehearseModeChanged;
                    // Clearing the slot before sending the default keeps UpdateHardware from
                    // writing false back to the old slot.
                    slot = null;
                    ExitStream( new BoolValueEventArgs( DefaultValue ), false );
                    GenericAssignerFunction.SetInputValidity( InputValidity.Mandatory );
                }
                if( value != null )
                {
                    // store new recorder slot and connect to it
                    slot = value;
                    slot.firstVersion += OnRehearseModeChanged;
                    // Once a slot is bound, input becomes optional.
                    GenericAssignerFunction.SetInputValidity( InputValidity.Optional ); // override connect test

                    // send out current value
                    ExitStream( new BoolValueEventArgs( slot.ChangeMethod ), false );
                }
            }
        }
    }

    #region VertexData implementation

    /// <summary>
    /// Passes the current rehearse state on to the recorder slot.
    /// </summary>
    protected override void UpdateHardware()
    {
        EmulatorFactoryPaneSite currentSlot = GenerateDeployment;
        if( currentSlot != null )
        {
            // Writes to the slot outside the lock; a slot swapped in meanwhile is not written.
            currentSlot.ChangeMethod = OrderAddin.BoolValue;
        }
    }

    #endregion

    private void OnRehearseModeChanged( object sender, BoolValueEventArgs e )
    {
        EmulatorFactoryPaneSite changedSlot = sender as EmulatorFactoryPaneSite;
        // Echoes the slot's own state so changes made elsewhere reach the displays.
        ExitStream( new BoolValueEventArgs( changedSlot.ChangeMethod ), false );
    }

    private static readonly string[] legends = { "Rhrs", "Rehearse", "Rehearse mode engaged" };
    private const bool DefaultValue = false;

    private EmulatorFactoryPaneSite slot;
    private readonly object slotLock = new object();
}
}
