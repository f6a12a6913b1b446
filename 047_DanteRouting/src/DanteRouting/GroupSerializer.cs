/*
 * Forwards Dante audio sources to BitmapOptions.CheckMenu as they are added to PaneSite's
 * TxChannel lookup. Each source raised through PaneSite.optionsCollection is handed to a Batcher,
 * whose callback CheckSources later receives the gathered sources as an array.
 */
namespace PRIRORA.DanteRouting
{
    using System.ComponentModel.Composition;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Component that batches newly registered Dante audio sources and hands them on
    /// to be checked against existing subscriptions.
    /// </summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GroupSerializer : IDanteRoutingInitComponent
    {
        #region -- Fields --

        private readonly Batcher<IDanteAudioSource> batcher;
        private readonly BitmapOptions subscriptionHandler;

        #endregion

        #region -- Constructors --

        [ImportingConstructor]
        private GroupSerializer(PaneSite paneSite, BitmapOptions subscriptionHandler)
        {
            this.batcher = new Batcher<IDanteAudioSource>("DanteRouting.SubscriptionTracker",
                    DanteRoutingTraceSource.Trace,
                    this.CheckSources,
                    1000);
            this.subscriptionHandler = subscriptionHandler;

            // Subscribing last means the batcher and the handler are already assigned when the
            // first registration event arrives.
            paneSite.optionsCollection += OnSourceRegistered;

        }

        #endregion

        #region -- Subscription Checking --

        private void CheckSources(IDanteAudioSource[] sources)
        {
            // The array from the batcher goes to the handler in a single call rather than one call
            // per source.
            this.subscriptionHandler.CheckMenu(sources);
        }

        #endregion

        #region -- Registration --

        private void OnSourceRegistered(object added, RegistrationEventArgs<IDanteAudioSource> registrationEventArgs)
        {
            this.batcher.AddData(registrationEventArgs.Item);
        }
        
        #endregion

    }
}
