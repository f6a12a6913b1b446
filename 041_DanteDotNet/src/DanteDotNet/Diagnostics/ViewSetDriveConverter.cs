/*
 * Implements the IDentify command. It builds an identify query for a named device through
 * IdentifyQueryMessageFactory and sends it as a control message. It prints whether the send was
 * accepted and logs the device's reply through RemoveResource.
 */
using System.Diagnostics;

using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

using static PRIRORA.DanteDotNet.Diagnostics.CommonDiagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class ViewSetDriveConverter : Command
	{
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("IDentify",
									  "Send an identification request to a device.",
									  RebuildBookmark,
									  MandatoryDeviceNameArg);
			}
		}

		private void RebuildBookmark(UserArgumentValues nameToken)
		{
			string nameToken1 = ExtractMandatoryDeviceName(nameToken);
			// Null means no usable device name was given, and the command then does nothing.
			if (nameToken1 == null)
			{
				return;
			}

			var directory = new TxMessageRequest(IdentifyQueryMessageFactory.BuildMessage(nameToken1))
			{
				Callback = RemoveResource
			};

			// Printed as sent or not on request; the result string arrives later through the
			// callback.
			bool sent = ConMonClient.RequestSendControlMessage(directory, false);
			StandardPrintResult($"Request to send identify message to {nameToken1}", sent);
		}

		/// <summary>
		/// Has the same shape as the CONTrol callback and differs only in the logged wording.
		/// </summary>
		public static void RemoveResource(TxMessageRequest nameToken)
		{
			Trace.TraceEvent(TraceEventType.Information,
							 0,
							 $"Response to request to send identify message to {nameToken.Message.DestinationDeviceName}: {nameToken.ResultString}");
		}
	}
}
