/*
 * Abstract operations that AddinScopeServerLayout forwards to. A protected internal method fills a
 * byte buffer with a given count and an optional int.
 */
namespace PRIRORA.SerialFramework
{
  public abstract class IconSiteServerLayout
  {
    public abstract bool QuoteReference { get; }
    public abstract bool UncheckMethod( string nextPropStore );
    public abstract bool GenerateDockingPane();
    public abstract bool DisableWindow();
    public abstract bool ExitActivator( EmulatorEventArgsServerLayout nextPropStore );
    protected internal abstract bool SortReference( uint nextPropStore, byte[] syncObjectCache, int activeManager = 0 );
  }
}
