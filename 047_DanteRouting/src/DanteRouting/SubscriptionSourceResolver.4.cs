/*
 * Reads the subscription named by a dest's RX channel and later looks up the matching source. The
 * constructor resolves the transmit device and channel names, tracing and stopping at the first
 * missing piece. DestHasSubscription is set to true only when both names are present. A device
 * name of "." is replaced by the host device's provisional name. FindSubscribedSource queries the
 * lookup passed in with those names and returns null when there is no subscription or no matching
 * source.
 */
using System.Diagnostics;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting {
	sealed class SubscriptionSourceResolver : DisposableObject
	{
		const string Tag = "SubscriptionSourceResolver: ";

		readonly TraceSource trace;
		readonly string txDeviceName;
		readonly string txChannelName;	

		/// <summary>
		/// Trace levels differ by case: a missing device name is only Verbose, while a missing RX
		/// channel, host device or channel name is an Error.
		/// </summary>
		public SubscriptionSourceResolver(IDanteAudioDest dest, TraceSource trace) {
			this.trace = trace;

			RxChannel rx = dest.RxChannel;
			if (rx == null) {
				trace.TraceEvent(TraceEventType.Error, 0, $"{Tag} dest {dest} has no RX channel.");
				return;
			}

			txDeviceName = rx.SubscriptionDeviceName;
			if (txDeviceName == null) {
				trace.TraceEvent(TraceEventType.Verbose, 0, $"{Tag} no subscription device specified for dest {dest}.");
				return;
			}

			if (txDeviceName == ".") {
				var host = rx.HostDevice;
				if (host == null) {
					trace.TraceEvent(TraceEventType.Error, 0, $"{Tag} host device of dest {dest} is unavailable.");
					return;
				}

				// this is a late binding. the services name is only valid if it is the provisional name.
				txDeviceName = host.Names.ProvisionalName;
				// On failure the device field keeps the null or empty name, but
				// DestHasSubscription stays false, so FindSubscribedSource never uses it.
				if (string.IsNullOrEmpty(txDeviceName)) {
					trace.TraceEvent(TraceEventType.Warning, 0, $"{Tag} dest {dest} is looped-back but the local device name is unavailable.");
					return;
				}
			}

			txChannelName = rx.SubscriptionChannelName;
			if (txChannelName == null) {
				trace.TraceEvent(TraceEventType.Error, 0, $"{Tag} tx device is {txDeviceName} but tx channel is unspecified for rx channel {rx} subscription.");
				return;
			}

			// Reached only when the RX channel, a device name and a channel name are all present.
			DestHasSubscription = true;
		}


		public bool DestHasSubscription { get; private set; }


		public IDanteAudioSource FindSubscribedSource(StubStream sourceLookup) {
			if (DestHasSubscription == false) return null;

			// The lookup is keyed by device name and channel name together, so a known device with
			// an unknown channel still gives null.
			var source = sourceLookup.IncreaseAction(txDeviceName, txChannelName);
			if (source == null) {
				trace.TraceEvent(TraceEventType.Warning, 0, $"{Tag} no Dante audio source known for {txDeviceName}.{txChannelName}.");
				return null;
			}

			return source;
		}
	}
}
