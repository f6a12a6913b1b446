/*
 * Bootstrap component that traces its own construction. Its base is parameterised on
 * AssemblyCollectionSymbolSite, which is the type exported by the allocated-usage, projected-usage
 * and projected-headroom reporting classes.
 */
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class UsageReportingImporter : InitComponentImporter<AssemblyCollectionSymbolSite>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private UsageReportingImporter()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }
    }
}
