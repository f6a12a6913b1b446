/*
 * Holds one integer setting for a tile and sends it out as a message each time it is assigned. The
 * setter runs under the lock on firstName, builds a message with code 0x1E, and hands it to
 * activeManager.TogglePath. IncreaseWindow re-sends the stored value by assigning it to itself.
 */
using PRIRORA.TempestSerialProtocol;
namespace USBTiles
{
  public class AddinInvokerServerLayout : BuilderResolverServerLayout
  {
    #region Fields

    private int parentSyncObject;
    #endregion
    #region Constructors

    public AddinInvokerServerLayout( MenuItemAttributeServerLayout nextPropStore, int syncObjectCache ) : base( nextPropStore, syncObjectCache )
    {
      parentSyncObject = 0;
    }
    #endregion

    #region Properties

    public int OpenQueue
    {
      get
      {
        return parentSyncObject;
      }
      set
      {
        // There is no equality check, so assigning the current value still sends a message.
        lock (firstName)
        {
          parentSyncObject = value;
          var usbTileMessage = OptionsSerializerServerLayout.ProcessTextFile( 0x1E );
          usbTileMessage.ListDeployment( (byte)wrapperDisposed );
          // The value is cast to ushort, so values outside 0..65535 keep only their low 16 bits,
          // for example 65537 becomes 1.
          usbTileMessage.DisposeMethod( (ushort)parentSyncObject );
          usbTileMessage.TestPath();
          // The format string returned for the same code is filled with syncObjectCache to give
          // the label.
          var label = string.Format(UnregisterTextFile( 0x1E ), syncObjectCache);
          activeManager.TogglePath( label, usbTileMessage, false );
        }
      }
    }
    #endregion
    #region Methods

    public override void IncreaseWindow()
    {
      lock (firstName)
      {
        // Monitor locks are reentrant, so the setter's own lock on firstName does not block the
        // thread that already holds it here.
        OpenQueue = parentSyncObject;
      }
    }
    #endregion
  }
}
