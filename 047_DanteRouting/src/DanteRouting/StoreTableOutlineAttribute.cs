/*
 * Collects Dante audio sources as they become available and hands them in batches to the imported
 * default-destination selector. The constructor subscribes to the source lookup's availability
 * event. Each event adds its source to a batcher, and the batcher later calls
 * ProcessSubscriptionChanges with an array of the gathered sources, which is passed straight on to
 * CopyBuilder.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting.IO;
using PRIRORA.RoutingEngine;
using PRIRORA.DanteRouting;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IDanteRoutingInitComponent))]
    internal sealed class StoreTableOutlineAttribute : IDanteRoutingInitComponent
    {
        #region Private Members

        private readonly Batcher<IDanteAudioSource> m_SsSubscriptionTracker;
        private readonly StoreEditorOutlineAttribute m_DefaultDestinationSelector;

        #endregion Private Members

        #region Constructors and Destructor

        [ImportingConstructor]
        private StoreTableOutlineAttribute(StoreEditorOutlineAttribute defaultDestinationSelector)
        {
            // The batcher and the selector are both assigned before the event subscription below,
            // so an availability event cannot reach OnSourceAvailable while either field is still
            // null.
            m_SsSubscriptionTracker = new Batcher<IDanteAudioSource>(
                "DanteRouting.SubscriptionTracker",
                DanteRoutingTraceSource.Trace,
                ProcessSubscriptionChanges,
                1000);
            m_DefaultDestinationSelector = defaultDestinationSelector;
            AudioSourceLookup.Instance.AudioSourceAvailable += OnSourceAvailable;
        }

        #endregion Constructors and Destructor

        #region Private Member Functions

        private void ProcessSubscriptionChanges(IDanteAudioSource[] sources)
        {
            m_DefaultDestinationSelector.CopyBuilder(sources);
        }
        
        #endregion Private Member Functions

        #region Event Handlers

        private void OnSourceAvailable(object sender, RegistrationEventArgs<IDanteAudioSource> args)
        {
            m_SsSubscriptionTracker.AddData(args.Item);
        }

        #endregion Event Handlers
    }
}
