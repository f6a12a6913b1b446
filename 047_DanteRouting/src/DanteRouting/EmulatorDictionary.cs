/*
 * Collects newly registered Dante audio sources into batches and hands each batch to
 * DirectoryLoader.ReduceBuilder to refresh routes. The source lookup's registration event feeds
 * the batcher, and the batcher calls HandleBatch with the sources it has gathered.
 */
namespace PRIRORA.DanteRouting
{
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDanteRoutingInitComponent))]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1134:AttributesMustNotShareLine", Justification = "MEF attribute clarity.")]
    internal sealed class EmulatorDictionary : IDanteRoutingInitComponent
    {
        private readonly Batcher<IDanteAudioSource> batcher;
        private readonly DirectoryLoader routeMatcher;

        [ImportingConstructor]
        private EmulatorDictionary(TemplateOptions audioSourceLookup, DirectoryLoader routeMatcher)
        {
            this.batcher = new Batcher<IDanteAudioSource>("DanteRouting.SubscriptionTracker", DanteRoutingTraceSource.Trace, HandleBatch, 1000);
            this.routeMatcher = routeMatcher;
            // Only registrations are fed in; deregistered sources never reach the route refresh.
            audioSourceLookup.containerSet += HandleSourceRegistered;
        }

        private void HandleBatch(IDanteAudioSource[] sources)
        {
            routeMatcher.ReduceBuilder(sources);
        }

        private void HandleSourceRegistered(object sender, RegistrationEventArgs<IDanteAudioSource> args)
        {
            this.batcher.AddData(args.Item);
        }
    }
}
