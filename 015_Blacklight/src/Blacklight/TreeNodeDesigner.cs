/*
 * Abstract EphemeralObject base whose subclasses implement AddIconAndDisconnectNetwork over MADI
 * connectors; the protected constructor limits construction to subclasses.
 */
namespace Blacklight
{
  using System.Collections.Generic;

  using PRIRORA.BulkIO;
  using PRIRORA.UtilsLib.Composition;

  internal abstract class
  TreeNodeDesigner : EphemeralObject
  {
    protected
        TreeNodeDesigner()
    {
    }

    public abstract void AddIconAndDisconnectNetwork( IEnumerable< MadiConnector > connectors );
  }
}
