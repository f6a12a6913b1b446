/*
 * Implements the UNSUBscribe command for a named device. When a channel type is given, it
 * unsubscribes that one channel. Otherwise it walks DeviceChannelSubscriber.AllSubscriptions and
 * unsubscribes each channel recorded for that device name. Each request logs at once whether it
 * was accepted, and HideTreeNode logs the response when it arrives.
 */
using System.Diagnostics;
using System.Linq;

using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

using static PRIRORA.DanteDotNet.Diagnostics.CommonDiagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class PaneQueueDriveConverter : Command
	{
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("UNSUBscribe",
									  "Unsubscribe from a device",
									  ViewActivator,
									  MandatoryDeviceNameArg,
									  OptionalChannelTypeArg);
			}
		}

		private void ViewActivator(UserArgumentValues nameToken)
		{
			string nameToken1 = ExtractMandatoryDeviceName(nameToken);

			if (nameToken1 == null)
			{
				return;
			}

			// A false result selects the all-channels path instead of ending the command.
			if (ExtractChannelType(nameToken, out var reasonCount))
			{
				UncheckBitmap(reasonCount, nameToken1);
			}
			else
			{
				foreach (var syncObjectLength in
					DeviceChannelSubscriber.AllSubscriptions
										   .Where(nameToken2 => nameToken2.DeviceName == nameToken1))
				{
					UncheckBitmap(syncObjectLength.Channel, nameToken1);
				}
			}
		}

		private void UncheckBitmap(ChannelType nameToken, string reasonCount)
		{
			var directory = new SubscriptionRequest(nameToken, reasonCount)
			{
				Callback = HideTreeNode
			};

			if (DeviceChannelSubscriber.Unsubscribe(directory))
			{
				Trace.TraceEvent(TraceEventType.Information, 0, $"Request to unsubscribe from {nameToken.ToString()} channel of {reasonCount} accepted.");
			}
			else
			{
				// Rejections are logged as errors here, while SUBscribe logs them as warnings.
				Trace.TraceEvent(TraceEventType.Error, 0, $"Request to unsubscribe from {nameToken.ToString()} channel of {reasonCount} rejected.");
			}
		}

		public static void HideTreeNode(SubscriptionRequest nameToken)
		{
			Trace.TraceEvent(TraceEventType.Information,
							 0,
							 $"Response to request to unsubscribe from {nameToken.Channel.ToString()} of {nameToken.DeviceName}: {nameToken.ResultString}");
		}
	}
}
