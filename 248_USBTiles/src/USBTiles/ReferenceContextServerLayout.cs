/*
 * A colour of three components, each kept as a full byte but packed as 4 bits into one ushort
 * code. The code always has the high nibble 0xF, and it is rebuilt whenever any component is set.
 * Colours are compared by this code elsewhere.
 */
namespace USBTiles
{
  public class ReferenceContextServerLayout
  {
    #region Static fields

    /// <summary>
    /// Equals 0xF000, the high-nibble marker that GenerateDockingPane ORs into every code.
    /// </summary>
    public const ushort nextPropStore = 61440;
    #endregion

    #region Fields

    private byte syncObjectCache;
    private byte activeManager;
    private byte wrapperDisposed;
    private ushort firstName;
    #endregion
    #region Constructors

    public ReferenceContextServerLayout( byte nextPropStore, byte syncObjectCache, byte activeManager )
    {
      this.syncObjectCache = nextPropStore;
      this.activeManager = syncObjectCache;
      wrapperDisposed = activeManager;
      GenerateDockingPane();
    }
    #endregion

    #region Properties

    public byte DisconnectAspect
    {
      get
      {
        return syncObjectCache;
      }
      set
      {
        syncObjectCache = value;
        GenerateDockingPane();
      }
    }

    public byte QuoteReference
    {
      get
      {
        return activeManager;
      }
      set
      {
        activeManager = value;
        GenerateDockingPane();
      }
    }

    public byte UncheckMethod
    {
      get
      {
        return wrapperDisposed;
      }
      set
      {
        wrapperDisposed = value;
        GenerateDockingPane();
      }
    }
    #endregion
    #region Methods

    private void GenerateDockingPane()
    {
      // Only the low 4 bits of each component are packed, while the getters return the full byte.
      // For example (0xF, 3, 0) gives 0xF000 | 0 << 8 | 3 << 4 | 0xF = 0xF03F. A component of 0x12
      // packs as 2.
      firstName = (ushort)(0xF000 | ((wrapperDisposed & 0xF) << 8) | ((activeManager & 0xF) << 4) | (syncObjectCache & 0xF));
    }
    public ushort DisableWindow()
    {
      return firstName;
    }
    #endregion
  }
}
