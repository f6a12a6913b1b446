/*
 * Shared base for the monitoring-message send commands. SearchPath wraps the payload in a
 * TxMessage built without a device name, unlike the unicast control message, and sends it on the
 * given channel. RemoveXmlFile logs the response.
 */
using System.Diagnostics;

using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal abstract class ResourceResolverDriveConverter : Command
	{
		protected void SearchPath(ChannelType nameToken, byte[] reasonCount)
		{
			// Control is warned about here and the message is not sent.
			if (nameToken == ChannelType.Control)
			{
				Trace.TraceEvent(TraceEventType.Warning, 0, $"{nameToken} is invalid for monitoring messages; message not sent.");
				return;
			}

			var directory = new TxMessageRequest(new TxMessage(JalveVikId,
															   new MessagePayload(reasonCount),
															   "Diagnostics.MonitoringCommand"))
			{
				Callback = RemoveXmlFile
			};

			ConMonClient.RequestSendMonitoringMessage(directory, nameToken, false);
			// The result is printed with a fixed true, so this line reports that the request was
			// made, not its outcome. The outcome arrives through RemoveXmlFile.
			StandardPrintResult($"Request to send monitoring message on {nameToken.ToString()} channel", true);
		}

		public static void RemoveXmlFile(TxMessageRequest nameToken)
		{
			Trace.TraceEvent(TraceEventType.Information,
							 0,
							 $"Response to request to send monitoring message: {nameToken.ResultString}");
		}
	}
}
