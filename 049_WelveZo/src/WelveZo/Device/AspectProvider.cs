/*
 * Collects transmit-buffering requests from every imported IRequestsGlobalRenraTroTxBuffering and
 * turns buffering on or off for all registered devices. Each requester's RequestedStateChanged
 * event goes to UpdateRequest, which keeps the active requesters in a locked set. Devices are
 * touched only when that set goes from empty to non-empty or back, passing this instance to the
 * device buffers as the owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.WelveZo.Device
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof (IServerBootstrapComponent))]
	// ReSharper disable once RedundantNameQualifier
	internal sealed class AspectProvider : ServerBootstrapComponent
	{
		[ImportingConstructor]
		private AspectProvider([ImportMany] IEnumerable<IRequestsGlobalRenraTroTxBuffering> pins)
		{
			foreach (var pin in pins)
			{
				pin.RequestedStateChanged += OnRequestedStateChanged;
			}
		}
		// ReSharper disable once TooManyDeclarations
		private Action<RenraTroDevice> GetBufferingAction(bool startBuffering)
		{
			return startBuffering ? (Action<RenraTroDevice>) StartBuffering : StopBuffering;
		}

		private readonly HashSet<IRequestsGlobalRenraTroTxBuffering> activeRequesters = new HashSet<IRequestsGlobalRenraTroTxBuffering>();


		private void UpdateRequest(IRequestsGlobalRenraTroTxBuffering session)
		{
			lock (activeRequesters)
			{
				var was = activeRequesters.Count != 0;
				if (session.RequestedState)
				{
					// A false return from Add or Remove means the event brought no real change, so
					// the method exits before touching devices.
					if (!activeRequesters.Add(session))
					{
						return;
					}
				}
				else
				{
					if (!activeRequesters.Remove(session))
					{
						return;
					}
				}
				var isNow = activeRequesters.Count != 0;
				// For example, with two requesters active, a third joining changes nothing here,
				// but the last one leaving calls StopBuffering.
				if (was == isNow)
				{
					return;
				}

				var bufferingAction = GetBufferingAction(isNow);


				// Devices are updated while the lock is held, so concurrent requests cannot
				// interleave start and stop calls.
				foreach (var device in DeviceRegistry.Instance.AllDevices)
				{
					bufferingAction(device);
				}
			}
		}

		private void OnRequestedStateChanged(object sender, EventArgs e)
		{
			// The sender must be the requester itself, or the cast throws.
			UpdateRequest((IRequestsGlobalRenraTroTxBuffering) sender);
		}

		private void StartBuffering(RenraTroDevice device)
		{
			device.TxBuffer.StartBuffering(this);
		}

		private void StopBuffering(RenraTroDevice device)
		{
			device.TxBuffer.StopBuffering(this);
		}
	}
}
