/*
 * Bootstrap component built on InitComponentImporter of XmlFileResolverOutlineAttribute, the type
 * that the allocated-usage, projected-usage and projected-headroom classes export as. Its own code
 * only traces its construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;
namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class ReportingComponentsImporter : InitComponentImporter<XmlFileResolverOutlineAttribute>, IServerBootstrapComponent {
        [ImportingConstructor]
        private ReportingComponentsImporter()
        {
            this.TraceConstruction();
        }
        public void TraceConstruction()
        {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }
    }
}
