using System.ComponentModel.Composition;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.UtilsLib.Composition;

namespace ZenleLin.Driver
{
    /// <summary>
    /// MEF exports this as IServerBootstrapComponent so the server can find it and import the
    /// IZenleLinInitComponent parts.
    /// </summary>
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class ZenleLinServerBootstrapComponent : InitComponentImporter<IZenleLinInitComponent>, IServerBootstrapComponent
    {
        internal ZenleLinServerBootstrapComponent()
        {
            // Construction is traced as soon as the object is created.
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
