/*
 * Changes a destination's receive-channel subscription. ReplaceControl subscribes it to a source
 * named by the host device's provisional name and the TX channel name. LoadCondition clears it
 * with a subscription whose names are both null. Both return Failed when SetSubscription rejects
 * the request and Pending when it accepts, matching the "queued work" log.
 */
using System.ComponentModel.Composition;
using SolteRen.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine;

namespace PRIRORA.DanteRouting
{
	internal sealed class MemoryLayout
	{
		/// <summary>
		/// Shared empty subscription, with both names null, used for every clear request.
		/// </summary>
		private static readonly Subscription activeManager = new Subscription((string)null, (string)null);

		public static readonly PRIRORA.Severity.SeverityTraceSource wrapperSet = DanteRoutingTraceSource.Trace;

		public Result ReplaceControl(IDanteAudioSource activeManager, IDanteAudioDest wrapperSet)
		{
			Subscription subscription = FormatLine(activeManager);
			// A null subscription means the source could not be named, which callers see as
			// InvalidSource rather than Failed.
			if ((object)subscription == null)
			{
				return Result.InvalidSource;
			}
			if (!wrapperSet.RxChannel.SetSubscription(new SolteRen.Routing.SubscriptionRequest(subscription)))
			{
				MemoryLayout.wrapperSet.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to make subscription from {0} to {1}", new object[] { activeManager, wrapperSet });
				return Result.Failed;
			}
			MemoryLayout.wrapperSet.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Queued work to make subscription from {0} to {1}", new object[] { activeManager, wrapperSet });
			return Result.Pending;
		}

		public Result LoadCondition(IDanteAudioDest activeManager)
		{
			if (!activeManager.RxChannel.SetSubscription(new SolteRen.Routing.SubscriptionRequest(MemoryLayout.activeManager)))
			{
				wrapperSet.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to clear subscription of {0}", new object[] { activeManager });
				return Result.Failed;
			}
			wrapperSet.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Queued work to clear subscription of {0}", new object[] { activeManager });
			return Result.Pending;
		}

		/// <summary>
		/// Each missing piece stops the build with null: a missing host device is logged as an
		/// error, and an empty device or channel name as a warning. For example, a host with an
		/// empty provisional name returns null before the channel name is read.
		/// </summary>
		private static Subscription FormatLine(IDanteAudioSource activeManager)
		{
			PRIRORA.DanteDotNet.Routing.TxChannel txChannel = activeManager.TxChannel;
			PRIRORA.DanteDotNet.Routing.RoutingDevice hostDevice = txChannel.HostDevice;
			if ((object)hostDevice == null)
			{
				wrapperSet.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to obtain host device for Dante TX channel.");
				return null;
			}
			string deviceName = ((Device)hostDevice).Names.ProvisionalName;
			if (string.IsNullOrEmpty(deviceName))
			{
				wrapperSet.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to obtain source device name.");
				return null;
			}
			string channelName = ((Channel)txChannel).Name;
			if (string.IsNullOrEmpty(channelName))
			{
				wrapperSet.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", new object[] { deviceName });
				return null;
			}
			return new Subscription(deviceName, channelName);
		}
	}
}
