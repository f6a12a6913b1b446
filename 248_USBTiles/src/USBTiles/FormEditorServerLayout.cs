/*
 * Holds one ushort value for a tile and sends it as a message with code 0x16. The setter sends
 * only when the value changes. IncreaseWindow sends it unconditionally, which refreshes the tile.
 */
using PRIRORA.TempestSerialProtocol;
namespace USBTiles
{
  public class FormEditorServerLayout : BuilderResolverServerLayout
  {
    #region Fields

    private ushort colorLength;
    #endregion
    #region Constructors

    public FormEditorServerLayout( MenuItemAttributeServerLayout nextPropStore, int syncObjectCache ) : base( nextPropStore, syncObjectCache )
    {
      colorLength = 0;
    }
    #endregion
    #region Properties

    public ushort BuildDomain
    {
      get
      {
        return colorLength;
      }
        set
        {
          lock (firstName)
          {
            // Assigning the same value sends nothing, so IncreaseWindow is the only way to force a
            // resend.
            if (value == colorLength) return;
            colorLength = value;
            InsertEditor();
          }
        }
    }
    #endregion
    #region Methods

    public override void IncreaseWindow()
    {
      lock (firstName)
      {
        InsertEditor();
      }
    }
    /// <summary>
    /// Takes no lock of its own, so both callers hold the lock on firstName before calling it. That
    /// keeps colorLength from changing while the message is built.
    /// </summary>
    private void InsertEditor()
    {
      var usbTileMessage = OptionsSerializerServerLayout.ProcessTextFile( 0x16 );
      usbTileMessage.ListDeployment( (byte)wrapperDisposed );
      usbTileMessage.DisposeMethod( colorLength );
      usbTileMessage.TestPath();
      activeManager.TogglePath( UnregisterTextFile( 0x16 ), usbTileMessage, false );
    }
    #endregion
  }
}
