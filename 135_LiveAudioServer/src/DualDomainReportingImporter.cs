namespace LiveAudioServer {
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.Functions;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib.Composition;
    using System.ComponentModel.Composition;

    /// <summary>
    ///     Composition plugin that imports the dual-domain routing reporting functions while the server boots.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DualDomainReportingImporter : InitComponentImporter<WindowConverterActivityService>, IServerBootstrapComponent { }
}
