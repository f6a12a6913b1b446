/*
 * Implements the CONTrol command, which sends a unicast control message with optional data to a
 * named device. The message carries JalveVikId and the label "Diagnostics.ControlCommand". The
 * send result is printed at once, and RemoveResource logs the device's response later.
 */
using System.Diagnostics;

using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;

using PRIRORA.DanteDotNet.Diagnostics.ConMon;

using static PRIRORA.DanteDotNet.Diagnostics.CommonDiagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class ProjectLayoutDriveConverter : Command
	{
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("CONTrol",
									  "Send a unicast control message using PRIRORA vendor ID, optionally with data.",
									  ShowBitmap,
									  MandatoryDeviceNameArg,
									  OptionalDataArgument);
			}
		}

		private void ShowBitmap(UserArgumentValues nameToken)
		{
			string nameToken1 = ExtractMandatoryDeviceName(nameToken);
			// A null name means extraction failed, so nothing is sent.
			if (nameToken1 == null)
			{
				return;
			}

			var directory = new TxMessageRequest(new TxMessage(nameToken1,
															   JalveVikId,
															   new MessagePayload(ExtractOptionalData(nameToken)),
															   "Diagnostics.ControlCommand"))
			{
				Callback = RemoveResource
			};

			// Whether it was sent is reported straight away; the actual outcome is only logged later by the
			// callback.
			bool sent = ConMonClient.RequestSendControlMessage(directory, false);
			StandardPrintResult($"Request to send control message to {nameToken1}", sent);
		}

		/// <summary>
		/// Used as the request callback. It reads the destination from the message itself instead
		/// of capturing the device name.
		/// </summary>
		public static void RemoveResource(TxMessageRequest nameToken)
		{
			Trace.TraceEvent(TraceEventType.Information,
							 0,
							 $"Response to request to send control message to {nameToken.Message.DestinationDeviceName}: {nameToken.ResultString}");
		}
	}
}
