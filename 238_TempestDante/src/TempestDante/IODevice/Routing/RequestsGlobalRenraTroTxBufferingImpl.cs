/*
 * Reports whether transmit buffering is requested, as an aggregate of every snapshot loader's
 * loading state, and raises an event only when that aggregate flips. The constructor subscribes
 * once to each loader's change event, and each notification recomputes the state from all loaders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class RequestsGlobalRenraTroTxBufferingImpl : IRequestsGlobalRenraTroTxBuffering
	{
		/// <summary>
		/// Stays false until a loader raises its change event, even if a loader is already loading
		/// at construction.
		/// </summary>
		private bool _requestedState;
		private readonly List<SnapshotLoader> _loaders = new List<SnapshotLoader>();

		[ImportingConstructor]
		private RequestsGlobalRenraTroTxBufferingImpl(SnapshotLoaderRegistry snapshotLoaders)
		{
			foreach (SnapshotLoader loader in snapshotLoaders.GetAllSnapshotLoaders())
			{
				_loaders.Add(loader);
				loader.IsLoadingSnapshotChanged += LoaderOnRequestedStateChanged;
			}
		}

		public bool RequestedState
		{
			get { return _requestedState; }
			private set
			{
				// This check suppresses repeat notifications: when one loader finishes while
				// another still loads, the state stays true and nothing is raised.
				if (_requestedState == value)
				{
					return;
				}
				_requestedState = value;
				OnRequestedStateChanged();
			}
		}

		public event EventHandler RequestedStateChanged;

		private void OnRequestedStateChanged()
		{
			// Copying the delegate first means a handler that unsubscribes between the null check
			// and the call cannot cause a null invocation.
			EventHandler temp = RequestedStateChanged;
			if (temp != null)
			{
				temp(this, EventArgs.Empty);
			}
		}

		private void LoaderOnRequestedStateChanged(object sender, EventArgs eventArgs)
		{
			// The state is an aggregate: requested while any loader is still loading.
			RequestedState = _loaders.Exists(loader => loader.IsLoadingSnapshot);
		}
	}
}
