using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;

namespace RehearseMode
{
/// <summary>
/// Provides auxiliary functions for the RecorderSlot atom.
/// </summary>
public class EditorServicePaneSite : ActionFactory
{
    public EditorServicePaneSite( FunctionId id )
        : base(
        new RealValueEventArgs( DefaultNumber ),
        MinNumber, MaxNumber,
        double.NaN,
        double.NaN )
    {
        UnregisterTextFile(
            new TreeNodeQueue( id, DisplayAs.NumberBox, legends, this, false,
            ScaleType.Undefined, double.NaN, double.NaN, 1.0, DisplayUnits.Undefined ),
            new StoreTree( this, GenericStorageProjectItemType.Emulator  ),
            new XmlFileSet ( this ) );

        GenericAssignerFunction.SetInputValidity(InputValidity.Mandatory);
    }

    /// <summary>
    /// Gets or sets the recorder slot whose recorder number is controlled by this function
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
                    slot.nameHandle -= OnRecorderNumberChanged;
                    // Clearing the slot before sending the default keeps UpdateHardware from
                    // writing the default back to the old slot.
                    slot = null;
                    ExitStream( new RealValueEventArgs( DefaultNumber ), false );
                    // With no slot bound, input is mandatory again.
                    GenericAssignerFunction.SetInputValidity( InputValidity.Mandatory );
                }
                if( value != null )
                {
                    // store new recorder slot and connect to it
                    slot = value;
                    slot.nameHandle += OnRecorderNumberChanged;
                    // Once a slot is bound, input becomes optional.
                    GenericAssignerFunction.SetInputValidity( InputValidity.Optional ); // override connect test

                    // send out current value
                    ExitStream( new RealValueEventArgs( slot.DisableNode ), false );
                }
            }
        }
    }

    #region VertexData implementation

    /// <summary>
    /// Passes the current recorder number on to the recorder slot.
    /// </summary>
    protected override void UpdateHardware()
    {
        // Reads through the locked property so a concurrent slot change is not seen half done.
        EmulatorFactoryPaneSite currentSlot = GenerateDeployment;
        if( currentSlot != null )
        {
            currentSlot.DisableNode = UpdateNode;
        }
    }

    #endregion

    private void OnRecorderNumberChanged( object sender, IntValueEventArgs e )
    {
        EmulatorFactoryPaneSite changedSlot = sender as EmulatorFactoryPaneSite;
        // Echoes the slot's own number so changes made elsewhere reach the displays.
        ExitStream( new RealValueEventArgs( changedSlot.DisableNode ), false );
    }

    private static readonly string[] legends = { "RecN", "Recorder num", "Recorder number" };
    private const int DefaultNumber = 0, MinNumber = 0, MaxNumber = 8;

    private EmulatorFactoryPaneSite slot;
    private readonly object slotLock = new object();
}
}
