/*
 * Defines the GSUBscribe console command, the subscribing counterpart of GUNSUBscribe. It takes a
 * mandatory channel type and passes a global subscribe request for it to the ConMon client's
 * global channel subscriber. It traces the outgoing request, and the request's callback later
 * traces the response.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics {
	internal class AssistantSiteEditorSerializer : Command
	{
		public AssistantSiteEditorSerializer ()
		{
		}
		public override CmdBase Cmd {
			get {
				return
						new Cmd( "GSUBscribe",
						"Globally subscribe to monitoring messages",
						ProcessDialog,
						MandatoryChannelTypeArg );
			}
		}

		private void ProcessDialog ( UserArgumentValues parentUri )
		{
			// A missing or unreadable channel type ends the command quietly, with no request and
			// no trace.
			if (!ExtractChannelType( parentUri,
					out ChannelType ak )) {
				return;
			}

			GlobalSubscriptionRequest al = new GlobalSubscriptionRequest( ak ) {
				Callback = UpdateReference
			};

			DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalSubscribe( al );
			Trace.TraceEvent( TraceEventType.Information, 0,
					"Requested to globally-subscribe to " + ak );
		}

		/// <summary>
		/// This is the callback set on the request. It reports the channel and its result string
		/// from that request.
		/// </summary>
		public static void UpdateReference ( GlobalSubscriptionRequest parentUri )
		{
			Trace.TraceEvent( TraceEventType.Information, 0,
					"Response to request to global-subscribe to " +
					parentUri.Channel + ": " + parentUri.ResultString );
		}
	}
}
