/*
 * Switches transmit buffering on every registered device according to imported requesters. Each
 * requester's change event updates a locked set of active requesters, and devices are told to
 * start or stop buffering, passing this controller, only when that set turns between empty and
 * non-empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.WelveZo.Device;

[Export(typeof(IServerBootstrapComponent))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class GlobalTxBufferingController : ServerBootstrapComponent
{
	private readonly HashSet<IRequestsGlobalRenraTroTxBuffering> activeRequesters = new();

	[ImportingConstructor]
	private GlobalTxBufferingController([ImportMany] IEnumerable<IRequestsGlobalRenraTroTxBuffering> requesters)
	{
		foreach (var requester in requesters)
		{
			requester.RequestedStateChanged += OnRequestedStateChanged;
		}
	}

	private Action<RenraTroDevice> GetBufferingAction(bool buffering)
	{
		if (buffering)
		{
			return StartBuffering;
		}
		return StopBuffering;
	}

	private void UpdateRequest(IRequestsGlobalRenraTroTxBuffering requester)
	{
		lock (activeRequesters)
		{
			var wasBuffering = activeRequesters.Count > 0;
			if (requester.RequestedState)
			{
				// A requester already in the set, or one already absent when clearing, changes
				// nothing, so repeated events don't re-trigger devices.
				if (!activeRequesters.Add(requester))
				{
					return;
				}
			}
			else if (!activeRequesters.Remove(requester))
			{
				return;
			}
			var isBuffering = activeRequesters.Count > 0;
			// Example: with two active requesters, one clears; the count goes from 2 to 1,
			// buffering stays on, so devices are left alone.
			if (wasBuffering == isBuffering)
			{
				return;
			}
			var action = GetBufferingAction(isBuffering);
			foreach (var device in DeviceRegistry.Instance.AllDevices)
			{
				action.Invoke(device);
			}
		}
	}

	private void OnRequestedStateChanged(object sender, EventArgs e)
	{
		UpdateRequest((IRequestsGlobalRenraTroTxBuffering)sender);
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
