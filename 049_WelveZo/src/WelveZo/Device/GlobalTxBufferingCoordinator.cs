/*
 * Turns the buffering requests of many independent requesters into one on/off switch for transmit
 * buffering on every RenraTroDevice in the device registry. The constructor subscribes to
 * RequestedStateChanged on each imported requester, and each event goes to UpdateRequester, which
 * adds the sender to a locked set or removes it. Devices are only told to start or stop when that
 * set goes from empty to non-empty or back, so three requesters turning on in turn issue a single
 * start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.WelveZo.Device
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class GlobalTxBufferingCoordinator :
		ServerBootstrapComponent
	{
		private readonly HashSet<IRequestsGlobalRenraTroTxBuffering> activeRequesters =
			new HashSet<IRequestsGlobalRenraTroTxBuffering>();

		[ImportingConstructor]
		private GlobalTxBufferingCoordinator(
			[ImportMany] IEnumerable<IRequestsGlobalRenraTroTxBuffering> requesters)
		{
			foreach (IRequestsGlobalRenraTroTxBuffering requester in
				requesters)
				requester.RequestedStateChanged += OnRequestedStateChanged;
		}

		private Action<RenraTroDevice> GetBufferingAction(
			bool bufferingRequired)
		{
			return bufferingRequired
				? new Action<RenraTroDevice>(StartBuffering)
				: new Action<RenraTroDevice>(StopBuffering);
		}

		private void UpdateRequester(
			IRequestsGlobalRenraTroTxBuffering
				requester)
		{
			lock (activeRequesters)
			{
				bool wasRequired = activeRequesters.Count != 0;

				// A repeated add or a remove of an absent requester returns early, so an event
				// that repeats the same state changes nothing.
				if (requester.RequestedState)
				{
					if (!activeRequesters.Add(
						requester))
						return;
				}
				else if (
					!activeRequesters.Remove(
						requester))
					return;
				bool
					isRequired = activeRequesters.Count != 0;

				// With two active requesters, one turning off leaves the count at 1; both flags
				// stay true, and no device is touched.
				if (wasRequired == isRequired)
					return;
				Action<RenraTroDevice> action
					= GetBufferingAction(isRequired);

				foreach (RenraTroDevice device in
					DeviceRegistry.Instance.AllDevices
						.OfType<RenraTroDevice>())
					action(device);
			}
		}

		private void OnRequestedStateChanged(object sender,
			EventArgs e)
		{
			UpdateRequester(
				(IRequestsGlobalRenraTroTxBuffering)sender);
		}

		private void StartBuffering(
			RenraTroDevice device)
		{
			// The same coordinator instance is passed here and in StopBuffering.
			device.TxBuffer.StartBuffering(this);
		}

		private void StopBuffering(
			RenraTroDevice device)
		{
			device.TxBuffer.StopBuffering(this);
		}
	}
}
