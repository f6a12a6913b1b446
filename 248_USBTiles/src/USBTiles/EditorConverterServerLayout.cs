/*
 * Holds one boolean flag for a tile and, under the lock on firstName, sends it as a message with
 * code 0x15 every time it is assigned, even to the same value. IncreaseWindow re-sends the current
 * flag.
 */
using PRIRORA.TempestSerialProtocol;
namespace USBTiles
{
  public class EditorConverterServerLayout : BuilderResolverServerLayout
  {
	  #region Fields

    private bool sessionEnabled;
    #endregion
    #region Constructors

    public EditorConverterServerLayout(
      MenuItemAttributeServerLayout nextPropStore, int syncObjectCache ) : base( nextPropStore, syncObjectCache )
    {
      sessionEnabled = false;
    }
    #endregion

    #region Properties

    public bool FreeNode
    {
      get
      {
        return sessionEnabled;
      }
      set
      {
        lock (firstName)
        {
          sessionEnabled = value;
          var usbTileMessage = OptionsSerializerServerLayout.ProcessTextFile( 0x15 );
          // Here wrapperDisposed is written as a ushort through DisposeMethod rather than as a
          // byte through ListDeployment.
          usbTileMessage.DisposeMethod( (ushort)wrapperDisposed );
          usbTileMessage.RegisterQueue( sessionEnabled );
          usbTileMessage.TestPath();
          // The text returned for the code is used as the label directly, with no formatting.
          activeManager.TogglePath( UnregisterTextFile( 0x15 ), usbTileMessage, false );
        }
      }
    }
    #endregion
    #region Methods

    public override void IncreaseWindow()
    {
      lock (firstName)
      {
        FreeNode = sessionEnabled;
      }
    }
    #endregion
  }
}
