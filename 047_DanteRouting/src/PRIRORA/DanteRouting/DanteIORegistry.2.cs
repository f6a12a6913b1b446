/*
 * Shared registry of Dante audio endpoints. It keeps one registry for sources and one for
 * destinations, both built on the same imported DomainsManager. The base is constructed with the
 * reserved Dante audio signal value.
 */
namespace PRIRORA.DanteRouting
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine.IO;
    using System.ComponentModel.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class DanteIORegistry : RoutableIORegistry<IDanteAudioSource, IDanteAudioDest>
    {
        private readonly Registry<IDanteAudioSource> sources;

        private readonly Registry<IDanteAudioDest> dests;

        [ImportingConstructor]
        private DanteIORegistry([Import] DomainsManager domainsManager)
            : base(Signals._08_DanteAudio_Reserved)
        {
            this.sources = new Registry<IDanteAudioSource>(domainsManager);
            this.dests = new Registry<IDanteAudioDest>(domainsManager);
        }

        public override Registry<IDanteAudioSource> Sources => sources;

        public override Registry<IDanteAudioDest> Dests => dests;
    }
}
