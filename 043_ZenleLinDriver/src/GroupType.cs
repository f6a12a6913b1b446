/*
 * Exported through MEF as an IServerBootstrapComponent and importing IZenleLinInitComponent parts
 * through its base class; the constructor calls TraceConstruction, which forwards to the
 * TraceConstructionExtension extension method.
 */
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.UtilsLib.Composition;


namespace ZenleLin.Driver
{
  [Export(typeof(IServerBootstrapComponent))]
  internal sealed class GroupType : InitComponentImporter<IZenleLinInitComponent>, IServerBootstrapComponent
  {
    internal GroupType()
    {
      TraceConstruction();
    }
    #region IServerBootstrapComponent

    public void TraceConstruction()
    {
      this.TraceConstructionExtension();
    }

    #endregion // IServerBootstrapComponent
  }
}
