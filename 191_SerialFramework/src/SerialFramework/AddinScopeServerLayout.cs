/*
 * Pairs an identifier string with an IconSiteServerLayout and forwards each operation to that
 * object, so callers work with one wrapper per identifier. SortReference passes the stored string
 * on to UncheckMethod, and AttachNode prints the string and the current state to the console.
 */
namespace PRIRORA.SerialFramework
{
  public class AddinScopeServerLayout
  {
    private readonly string nextPropStore;
    private readonly IconSiteServerLayout syncObjectCache;
    protected AddinScopeServerLayout( string nextPropStore, IconSiteServerLayout syncObjectCache )
    {
      this.nextPropStore = nextPropStore;
      this.syncObjectCache = syncObjectCache;
    }
    public string InsertSymbol
    {
      get
      {
        return nextPropStore;
      }
    }
    public IconSiteServerLayout CheckMenuItem
    {
      get
      {
        return syncObjectCache;
      }
    }
    public bool NavigateDialog()
    {
      return CheckMenuItem.QuoteReference;
    }
    public virtual bool SortReference()
    {
      return CheckMenuItem.UncheckMethod( InsertSymbol );
    }
    public virtual void CleanAddin()
    {
      CheckMenuItem.GenerateDockingPane();
    }
    public bool CopyEmulator( EmulatorEventArgsServerLayout nextPropStore )
    {
      return CheckMenuItem.ExitActivator( nextPropStore );
    }
    public bool UpdateDisk()
    {
      return CheckMenuItem.DisableWindow();
    }
    /// <summary>
    /// The arguments are reordered when forwarded: the uint count goes first and the byte buffer
    /// second.
    /// </summary>
    protected bool ShowXmlFile( byte[] nextPropStore, uint syncObjectCache, int activeManager )
    {
      return CheckMenuItem.SortReference( syncObjectCache, nextPropStore, activeManager );
    }
    public virtual void AttachNode( string nextPropStore )
    {
      // The argument is printed in front of each label as a prefix.
      System.Console.WriteLine( "{0}Serial Number: {1}", nextPropStore, InsertSymbol );
      System.Console.WriteLine( "{0}Connection Open: {1}", nextPropStore, NavigateDialog() );
    }
  }
}
