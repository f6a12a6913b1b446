/*
 * Exports a server bootstrap component through MEF that logs its own construction. The composition
 * container creates it through the private importing constructor.
 */
#region

using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.UtilsLib.Composition;

#endregion

namespace LiveDanteExpansion.Driver
{
  [Export(typeof(IServerBootstrapComponent))]
  internal sealed class LiveDanteExpansionInitComponent : InitComponentImporter<ILiveDanteExpansionInitComponent>,
    IServerBootstrapComponent
  {
    /// <summary>
    /// A private constructor is enough here, because MEF can call non-public constructors marked
    /// with ImportingConstructor.
    /// </summary>
    [ImportingConstructor]
    private LiveDanteExpansionInitComponent()
    {
      TraceConstruction();
    }

    #region IServerBootstrapComponent Members
    /// <remarks>Generates construction log message</remarks>
    public void TraceConstruction()
    {
      this.TraceConstructionExtension();
    }
    #endregion      
  }
}
