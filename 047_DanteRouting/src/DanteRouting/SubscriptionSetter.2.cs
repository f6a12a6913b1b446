/*
 * Turns a source into a device subscription and writes it to the receiving channel's host device.
 * A Dante source becomes a subscription holding its host device's provisional name and its TX
 * channel name. A RENSAVIA67 source becomes one built from its SDP GUID and slot, and clearing
 * writes DanteSubscription.Blank. SetSubscription walks from the dest to its RX channel and then
 * to the host device, returning Fail if any link is null and WorkScheduled otherwise. That result
 * decides whether the public methods log at Verbose or at Error.
 */
using System.Diagnostics;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
	internal static class SubscriptionSetter
	{
		/// <summary>
		/// A source that cannot yield a subscription returns FailSrcInvalid before the dest is
		/// examined, so when both source and dest are bad, the source error is the one reported.
		/// </summary>
		public static Result MakeSubscription(IDanteAudioSource source, IDanteAudioDest dest)
		{
			DanteSubscription subscription = CreateSubscription(source);
			if (subscription == null)
			{
				return Result.FailSrcInvalid;
			}
			Result result = SetSubscription(dest, subscription);
			if (result == Result.WorkScheduled)
			{
				Log.TraceEvent(TraceEventType.Verbose, 0, "Queued work to make subscription from {0} to {1}", source, dest);
			}
			else
			{
				// Any result other than WorkScheduled is logged as Error; SetSubscription can only
				// return Fail in that case.
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to request make subscription from {0} to {1}", source, dest);
			}
			return result;
		}

		/// <summary>
		/// The null check mirrors the Dante overload, but the RENSAVIA67 builder never returns
		/// null, so only the dest can fail here.
		/// </summary>
		public static Result MakeSubscription(Rensavia67AudioSource source, IDanteAudioDest dest)
		{
			Rensavia67Subscription subscription = CreateSubscription(source);
			if (subscription == null)
			{
				return Result.FailSrcInvalid;
			}
			Result result = SetSubscription(dest, subscription);
			if (result == Result.WorkScheduled)
			{
				Log.TraceEvent(TraceEventType.Verbose, 0, "Queued work to make subscription from {0} to {1}", source, dest);
			}
			else
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to request make subscription from {0} to {1}", source, dest);
			}
			return result;
		}

		/// <summary>
		/// Clearing needs no source: the blank subscription replaces whatever the RX channel had.
		/// </summary>
		public static Result ClearSubscription(IDanteAudioDest dest)
		{
			Result result = SetSubscription(dest, DanteSubscription.Blank);
			if (result == Result.WorkScheduled)
			{
				Log.TraceEvent(TraceEventType.Verbose, 0, "Queued work to clear subscription of {0}", dest);
			}
			else
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to request clear subscription of {0}", dest);
			}
			return result;
		}

		private static Result SetSubscription(IDanteAudioDest dest, DanteSubscription subscription)
		{
			// Each link of the dest, RX channel and host device chain is checked in order, and the
			// first null one is logged and turned into Fail.
			if (dest == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Invalid dest");
				return Result.Fail;
			}
			RxChannel rxChannel = dest.RxChannel;
			if (rxChannel == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Invalid rx channel for {0}", dest);
				return Result.Fail;
			}
			RoutingDevice hostDevice = rxChannel.HostDevice;
			if (hostDevice == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Invalid host device for {0}", rxChannel);
				return Result.Fail;
			}
			// While suppression is active the device is not touched, yet WorkScheduled is still
			// returned. Callers and the log therefore report queued work in both cases.
			if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
			{
				hostDevice.SetSubscription(rxChannel, subscription);
			}
			return Result.WorkScheduled;
		}

		private static Result SetSubscription(IDanteAudioDest dest, Rensavia67Subscription subscription)
		{
			if (dest == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Invalid dest");
				return Result.Fail;
			}
			RxChannel rxChannel = dest.RxChannel;
			if (rxChannel == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Invalid rx channel for {0}", dest);
				return Result.Fail;
			}
			RoutingDevice hostDevice = rxChannel.HostDevice;
			if (hostDevice == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Invalid host device for {0}", rxChannel);
				return Result.Fail;
			}
			// The suppression check and its result behave the same as in the Dante overload.
			if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
			{
				hostDevice.SetSubscription(rxChannel, subscription);
			}
			return Result.WorkScheduled;
		}

		private static DanteSubscription CreateSubscription(IDanteAudioSource source)
		{
			// Each missing link returns null, which MakeSubscription turns into FailSrcInvalid.
			TxChannel txChannel = source.TxChannel;
			if (txChannel == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to Dante TX channel from source.");
				return null;
			}
			RoutingDevice hostDevice = txChannel.HostDevice;
			if (hostDevice == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to obtain host device for Dante TX channel.");
				return null;
			}
			// An empty provisional name is treated the same as a null one, so such a device cannot
			// be a subscription source.
			string provisionalName = hostDevice.Names.ProvisionalName;
			if (string.IsNullOrEmpty(provisionalName))
			{
				Log.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain source device name.");
				return null;
			}
			string name = txChannel.Name;
			// The channel name must also be non-empty, because the subscription is built from the
			// device name and channel name together.
			if (string.IsNullOrEmpty(name))
			{
				Log.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", provisionalName);
				return null;
			}
			return new DanteSubscription(provisionalName, name);
		}

		/// <summary>
		/// RENSAVIA67 subscriptions are built from the SDP GUID and slot with no checks, so this never
		/// returns null.
		/// </summary>
		private static Rensavia67Subscription CreateSubscription(Rensavia67AudioSource source)
		{
			return new Rensavia67Subscription(source.SdpGuid, source.Slot);
		}

		/// <summary>
		/// All subscription traces go through this source, created with SourceLevels.Information.
		/// </summary>
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("DanteRouting.SubscriptionSetter", SourceLevels.Information);
	}
}
