/*
 * Writes a source onto a Dante destination's receive channel as a subscription, or clears that
 * subscription. Each SetSubscription overload first builds a DanteSubscription or a
 * Rensavia67Subscription from the source. ApplySubscription then walks from the dest to its
 * RxChannel and then to the HostDevice, and hands the subscription to that device. A missing dest,
 * channel or device gives AddressNotEditable, while a Dante source that cannot be described gives
 * Failed. Performed is returned whenever the walk succeeds, including when
 * DanteSubscriptionModificationSuppressor suppresses the device call.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Services;
using Channel = PRIRORA.DanteDotNet.Routing.Channel;

namespace PRIRORA.DanteRouting
{
	internal static class SubscriptionSetter
	{
		static readonly SeverityTraceSource Trace = new SeverityTraceSource("DanteRouting.SubscriptionSetter", SourceLevels.Information);

		/// <summary>
		/// Sets dest >> source
		/// </summary>
		/// <returns>The RoutingEngine Result</returns>
		public static Result SetSubscription(IDanteAudioSource source, IDanteAudioDest dest)
		{
			var addr = CreateSubscription(source);
			if (addr == null)
			{
				return Result.Failed;
			}
			var result = ApplySubscription(dest, addr);
			if (result == Result.Performed)
				Trace.TraceEvent(TraceEventType.Verbose, 0, "Queued work to make subscription from {0} to {1}", source, dest);
			else
				Trace.TraceEvent(TraceEventType.Error, 0, "Failed to request make subscription from {0} to {1}", source, dest);
			return result;
		}

		/// <summary>
		/// Sets dest >> source
		/// </summary>
		/// <returns>The RoutingEngine Result</returns>
		public static Result SetSubscription(Rensavia67AudioSource source, IDanteAudioDest dest)
		{
			var addr = CreateSubscription(source);
			if (addr == null)
			{
				return Result.Failed;
			}
			var result = ApplySubscription(dest, addr);
			if (result == Result.Performed)
				Trace.TraceEvent(TraceEventType.Verbose, 0, "Queued work to make subscription from {0} to {1}", source, dest);
			else
				Trace.TraceEvent(TraceEventType.Error, 0, "Failed to request make subscription from {0} to {1}", source, dest);
			return result;
		}

		/// <summary>
		/// Clears subscription to dest
		/// </summary>
		/// <returns>The RoutingEngine Result</returns>
		public static Result ClearSubscription(IDanteAudioDest dest)
		{
			var result = ApplySubscription(dest, DanteSubscription.Blank);
			if (result == Result.Performed)
				Trace.TraceEvent(TraceEventType.Verbose, 0, "Queued work to clear subscription of {0}", dest);
			else
				Trace.TraceEvent(TraceEventType.Error, 0, "Failed to request clear subscription of {0}", dest);
			return result;
		}

		/// <summary>
		/// Each link in the chain from dest to RxChannel to HostDevice is checked in turn. The
		/// first missing link is logged and stops the call before the device is touched.
		/// </summary>
		static Result ApplySubscription(IDanteAudioDest dest, DanteSubscription address)
		{
			if (dest == null)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "Invalid dest");
				return Result.AddressNotEditable;
			}
			var rxChannel = dest.RxChannel;
			if (rxChannel == null)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "Invalid rx channel for {0}", dest);
				return Result.AddressNotEditable;
			}
			var hostDevice = rxChannel.HostDevice;
			if (hostDevice == null)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "Invalid host device for {0}", rxChannel);
				return Result.AddressNotEditable;
			}
			// When modification is suppressed, the device is not called, yet Performed is still
			// returned. Callers cannot tell a suppressed request from a sent one.
			if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
				hostDevice.SetSubscription(rxChannel, address);
			return Result.Performed;
		}

		/// <summary>
		/// Identical to the Dante overload except for the subscription type, which selects the
		/// RENSAVIA67 SetSubscription overload on the host device.
		/// </summary>
		static Result ApplySubscription(IDanteAudioDest dest, Rensavia67Subscription address)
		{
			if (dest == null)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "Invalid dest");
				return Result.AddressNotEditable;
			}
			var rxChannel = dest.RxChannel;
			if (rxChannel == null)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "Invalid rx channel for {0}", dest);
				return Result.AddressNotEditable;
			}
			var hostDevice = rxChannel.HostDevice;
			if (hostDevice == null)
			{
                Trace.TraceEvent(TraceEventType.Error, 0, "Invalid host device for {0}", rxChannel);
				return Result.AddressNotEditable;
			}
            if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
                hostDevice.SetSubscription(rxChannel, address);
			return Result.Performed;
		}

		/// <summary>
		/// The subscription names the source by the host device's provisional name and the TX
		/// channel's name. An empty name is rejected just like a missing one, and name problems are
		/// logged as warnings rather than errors.
		/// </summary>
		static DanteSubscription CreateSubscription(IDanteAudioSource source)
		{
			var txChannel = source.TxChannel;
			if (txChannel == null)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "Failed to Dante TX channel from source.");
				return null;
			}

			var hostDevice = txChannel.HostDevice;
			if (hostDevice == null)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "Failed to obtain host device for Dante TX channel.");
				return null;
			}

			var sourceDeviceName = hostDevice.Names.ProvisionalName;
			if (string.IsNullOrEmpty(sourceDeviceName))
			{
				Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain source device name.");
				return null;
			}

			var sourceChannelName = txChannel.Name;
			if (string.IsNullOrEmpty(sourceChannelName))
			{
				Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", sourceDeviceName);
				return null;
			}

			return new DanteSubscription(sourceDeviceName, sourceChannelName);
		}

		/// <summary>
		/// No null checks here: the RENSAVIA67 subscription is built from the source's SDP id and slot
		/// as they are.
		/// </summary>
		static Rensavia67Subscription CreateSubscription(Rensavia67AudioSource source)
		{
			return new Rensavia67Subscription(source.SdpGuid, source.Slot);
		}
	}
}
