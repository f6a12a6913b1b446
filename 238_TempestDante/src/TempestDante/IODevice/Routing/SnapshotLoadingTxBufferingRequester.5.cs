/*
 * Turns snapshot-loading activity into the request exposed by IRequestsGlobalRenraTroTxBuffering.
 * At construction it subscribes to each loader the registry returns. RequestedState is recomputed
 * whenever any loader's loading flag changes, and RequestedStateChanged fires only when that value
 * actually flips.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.RoutingEngine.Snapshotting;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
	internal sealed class SnapshotLoadingTxBufferingRequester : IRequestsGlobalRenraTroTxBuffering
	{
		private bool requestedState;
		/// <summary>
		/// Loaders are captured at construction, so ones added to the registry later are neither
		/// watched nor counted.
		/// </summary>
		private readonly List<SnapshotLoader> snapshotLoaders = new List<SnapshotLoader>();
		
		[ImportingConstructor]
		private SnapshotLoadingTxBufferingRequester(SnapshotLoaderRegistry snapshotLoaderRegistry)
		{
			foreach (var loader in snapshotLoaderRegistry.GetAllSnapshotLoaders())
			{
				snapshotLoaders.Add(loader);
				loader.IsLoadingSnapshotChanged += HandleIsLoadingSnapshotChanged;
			}
		}

		public bool RequestedState
		{
			get { return requestedState; }
			private set
			{
				if (requestedState == value)
					return;
				requestedState = value;
				OnRequestedStateChanged();
			}
		}

		public event EventHandler RequestedStateChanged;

		private void OnRequestedStateChanged()
		{
			// Copying the delegate to a local means a concurrent unsubscribe cannot null it
			// between the check and the call.
			var handler = RequestedStateChanged;
			handler?.Invoke(this, EventArgs.Empty);
		}

		private void HandleIsLoadingSnapshotChanged(object sender, EventArgs e)
		{
			// Overlapping loads are combined: requested while any loader is still loading.
			RequestedState = snapshotLoaders.Exists(loader => loader.IsLoadingSnapshot);
		}
	}
}
