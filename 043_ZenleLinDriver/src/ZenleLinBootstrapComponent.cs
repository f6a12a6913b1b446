namespace ZenleLin.Driver
{
    using System.ComponentModel.Composition;
    using PRIRORA.ZenleLin.Driver;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Exported through MEF as a server bootstrap component; the base type imports the
    /// IZenleLinInitComponent parts.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ZenleLinBootstrapComponent
        : InitComponentImporter<IZenleLinInitComponent>, IServerBootstrapComponent
    {
        internal ZenleLinBootstrapComponent()
        {
            this.TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
