namespace ZenleLin.Driver
{
    using System.ComponentModel.Composition;
    using PRIRORA.ZenleLin.Driver;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// The export lets the server bootstrap find and run every IZenleLinInitComponent.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ZenleLinInitComponentImporter : InitComponentImporter<IZenleLinInitComponent>, IServerBootstrapComponent
    {
    }
}
