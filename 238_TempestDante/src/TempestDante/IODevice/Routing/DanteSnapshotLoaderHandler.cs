/*
 * Exported as the shared global TX-buffering requester. At construction it subscribes to every
 * snapshot loader held by the registry. Whenever any loader's loading flag changes, it sets
 * RequestedState to true if at least one loader is loading. RequestedStateChanged fires only when
 * that value actually flips.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.RoutingEngine.Snapshotting;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	///     Allows outside callers to enable or disable all dante devices from listening to the network while snapshots
	///     are loading.
	/// </summary>
	[Export(typeof (IRequestsGlobalRenraTroTxBuffering))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteSnapshotLoaderHandler : IRequestsGlobalRenraTroTxBuffering
	{
		private bool _requestedState;
		private EventHandler _requestedStateChanged;
		private readonly List<SnapshotLoader> _loaders = new List<SnapshotLoader>();

		[ImportingConstructor]
		private DanteSnapshotLoaderHandler(SnapshotLoaderRegistry snapshotLoaderRegistry)
		{
			// Loaders are captured only once, here; loaders added to the registry later are
			// neither tracked nor subscribed to.
			foreach (SnapshotLoader loader in snapshotLoaderRegistry.GetAllSnapshotLoaders())
			{
				_loaders.Add(loader);
				loader.IsLoadingSnapshotChanged += loader_IsLoadingSnapshotChanged;
			}
		}

		public bool RequestedState
		{
			get { return _requestedState; }
			private set
			{
				// Skipping equal values means a second loader that starts while another is already
				// loading raises no event.
				if (_requestedState == value)
					return;
				_requestedState = value;
				OnRequestedStateChanged();
			}
		}

		public event EventHandler RequestedStateChanged
		{
			add { _requestedStateChanged += value; }
			remove { _requestedStateChanged -= value; }
		}

		private void OnRequestedStateChanged()
		{
			EventHandler handler = _requestedStateChanged;
			if (handler != null)
				handler(this, System.EventArgs.Empty);
		}

		private void loader_IsLoadingSnapshotChanged(object sender, System.EventArgs e)
		{
			// The state stays requested while any loader is still loading.
			RequestedState = _loaders.Exists(loader => loader.IsLoadingSnapshot);
		}
	}
}
