/*
 * Abstract base for tiles that have two colour triples and a mode byte. Each setter runs under the
 * lock on firstName, ignores null or unchanged values, and calls the one abstract hook for that
 * value, so a subclass sends only what changed. IncreaseWindow calls all three hooks to resend
 * everything. ListDeployment turns a LedStatus into the mode byte.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestSerialProtocol;
namespace USBTiles
{
  public abstract class LineLoaderServerLayout : BuilderResolverServerLayout
  {
    #region Constants

    /// <summary>
    /// These four constants equal the mode bytes 0..3 that ListDeployment assigns for ColourLoop,
    /// DiagonalLine, ColourBlind and Noise.
    /// </summary>
    public const int lockHeader = 0;
    public const int syncObjectCollection = 1;
    public const int idCollection = 2;
    public const int keywordsMap = 3;
    #endregion

    #region Fields

    private ReferenceContextServerLayout filterAvailable;
    private ReferenceContextServerLayout managerToken;
    private byte propStoreCache;
    private DialogSettingsServerLayout messageMap;
    #endregion
    protected LineLoaderServerLayout( MenuItemAttributeServerLayout nextPropStore, int syncObjectCache ) : base( nextPropStore, syncObjectCache )
    {
      // Both colours start as the same shared table entry. The setters replace the reference
      // rather than change the entry, so the table is not altered.
      filterAvailable = managerToken = DiskStreamServerLayout.SearchPartition( LedColourType.None );
      propStoreCache = 0;
    }
    protected abstract void TestClient();
    protected abstract void RebuildNetwork();
    protected abstract void ClearFile();
    protected abstract void DisposeOutline();
    #region Properties

    /// <summary>
    /// Plain storage with no lock and no hook, so assigning it sends nothing.
    /// </summary>
    public DialogSettingsServerLayout AssignerOutputHandler
    {
      get
      {
        return messageMap;
      }
      set
      {
        messageMap = value;
      }
    }
    public ReferenceContextServerLayout SaveAssembly
    {
      get
      {
        return filterAvailable;
      }
      set
      {
        lock (firstName)
        {
          // Values are compared by their packed DisableWindow code, so a different object with the
          // same components counts as unchanged. filterAvailable is never null after construction,
          // so calling DisableWindow on it cannot fail.
          if (value == null || value.DisableWindow() == filterAvailable.DisableWindow()) return;
          filterAvailable = value;
          ClearFile();
        }
      }
    }

    public ReferenceContextServerLayout CheckIcon
    {
      get
      {
        return managerToken;
      }
      set
      {
        lock (firstName)
        {
          // Same rule as SaveAssembly: null and same-code values are ignored, and only a real
          // change calls RebuildNetwork.
          if (value == null || value.DisableWindow() == managerToken.DisableWindow()) return;
          managerToken = value;
          RebuildNetwork();
        }
      }
    }
    
    public byte RegisterQueue
    {
      get
      {
        return propStoreCache;
      }
      set
      {
        lock (firstName)
        {
          // Only a real change calls TestClient, so repeated ListDeployment calls with the same
          // status send nothing.
          if (value == propStoreCache) return;
          propStoreCache = value;
          TestClient();
        }
      }
    }
    #endregion
    #region Methods

    public override void IncreaseWindow()
    {
      lock (firstName)
      {
        // Calls the hooks in a fixed order: first colour, second colour, then mode.
        ClearFile();
        RebuildNetwork();
        TestClient();
      }
    }
    public void ListDeployment( LedStatus nextPropStore )
    {
      var nextDockPane = nextPropStore;
      // Any other LedStatus value leaves the mode byte unchanged.
      switch (nextDockPane)
      {
        case LedStatus.ColourLoop:
          RegisterQueue = 0;
          break;
        case LedStatus.DiagonalLine:
          RegisterQueue = 1;
          break;
        case LedStatus.ColourBlind:
          RegisterQueue = 2;
          break;
        case LedStatus.Noise:
          RegisterQueue = 3;
          break;
      }
    }
    #endregion
  }
}
