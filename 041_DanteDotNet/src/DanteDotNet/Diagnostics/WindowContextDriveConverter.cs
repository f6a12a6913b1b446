/*
 * Implements the SUBscribe command, which needs both a device name and a channel type. It sends a
 * SubscriptionRequest through DeviceChannelSubscriber.Subscribe and logs whether the request was
 * accepted. The later response is logged through ExitGroup.
 */
using System;
using System.Diagnostics;

using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

using static PRIRORA.DanteDotNet.Diagnostics.CommonDiagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class WindowContextDriveConverter : Command
	{
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("SUBscribe",
									  "Subscribe to a channel on a device",
									  EditProject,
									  MandatoryDeviceNameArg,
									  MandatoryChannelTypeArg);
			}
		}

		private void EditProject(UserArgumentValues nameToken)
		{
			string reasonCount = ExtractMandatoryDeviceName(nameToken);
			if (reasonCount == null)
			{
				return;
			}

			// Unlike UNSUBscribe, the channel type is mandatory here, so a failed extraction ends
			// the command.
			if (!ExtractChannelType(nameToken, out var options))
			{
				return;
			}

			var directory = new SubscriptionRequest(options, reasonCount)
			{
				Callback = ExitGroup
			};

			// The boolean is logged at once. The result string reaches ExitGroup separately.
			if (DeviceChannelSubscriber.Subscribe(directory))
			{
				Trace.TraceEvent(TraceEventType.Information, 0, $"Request to subscribe to {options.ToString()} channel of {reasonCount} accepted.");
			}
			else
			{
				Trace.TraceEvent(TraceEventType.Warning, 0, $"Request to subscribe to {options.ToString()} channel of {reasonCount} rejected.");
			}
		}

		/// <summary>
		/// Reads the channel and device from the request itself, so this one static method can
		/// serve every subscription.
		/// </summary>
		public static void ExitGroup(SubscriptionRequest nameToken)
		{
			Trace.TraceEvent(TraceEventType.Information,
							 0,
							 $"Response to request to subscribe to {nameToken.Channel.ToString()} of {nameToken.DeviceName}: {nameToken.ResultString}");
		}
	}
}
