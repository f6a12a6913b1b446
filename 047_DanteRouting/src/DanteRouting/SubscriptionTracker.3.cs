/*
 * Collects Dante audio sources as they become available and passes them in batches to the injected
 * handler. The constructor subscribes to AudioSourceLookup's AudioSourceAvailable event, and each
 * event adds its item to a Batcher. The Batcher later calls ProcessSources with an array, which is
 * handed to DisconnectBitmap.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	[Export(typeof(IDanteRoutingInitComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SubscriptionTracker : IDanteRoutingInitComponent
	{
		[ImportingConstructor]
		private SubscriptionTracker(ReferenceDesignerSymbolSite sourceHandler)
		{
			batcher = new Batcher<IDanteAudioSource>("DanteRouting.SubscriptionTracker", DanteRoutingTraceSource.Trace, ProcessSources, 1000);
			this.sourceHandler = sourceHandler;
			// Sources announced before this shared part is constructed are never added to the
			// batcher.
			AudioSourceLookup.Instance.AudioSourceAvailable += OnAudioSourceAvailable;
		}

		private void ProcessSources(IDanteAudioSource[] sources)
		{
			sourceHandler.DisconnectBitmap(sources);
		}

		private void OnAudioSourceAvailable(object sender, RegistrationEventArgs<IDanteAudioSource> e)
		{
			batcher.AddData(e.Item);
		}

		private readonly Batcher<IDanteAudioSource> batcher;

		private readonly ReferenceDesignerSymbolSite sourceHandler;
	}
}
