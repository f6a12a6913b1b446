/*
 * Defines the GUNSUBscribe console command. It takes a mandatory channel type and sends a global
 * unsubscribe request for it through the ConMon client's global channel subscriber. It traces the
 * request when it is sent and traces the result later, when the request's callback fires.
 */
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics {
	internal class AddinScopeEditorSerializer : Command
	{
		public AddinScopeEditorSerializer ()
		{
		}
		public override CmdBase Cmd {
			get {
				return
						new Cmd( "GUNSUBscribe",
						"Globally unsubscribe from monitoring messages",
						FreeOutline,
						MandatoryChannelTypeArg );
			}
		}

		private void FreeOutline ( UserArgumentValues parentUri )
		{
			// If no channel type can be extracted from the arguments, nothing is sent or traced.
			if (!ExtractChannelType( parentUri,
					out ChannelType ak )) {
				return;
			}

			GlobalSubscriptionRequest al = new GlobalSubscriptionRequest( ak ) {
				Callback = UncheckReference
			};

			DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalUnsubscribe( al );
			Trace.TraceEvent( TraceEventType.Information, 0,
					"Requested to globally-unsubscribe from " + ak );
		}

		/// <summary>
		/// This is the request's callback. It reads the channel and the result text back from the
		/// same request object.
		/// </summary>
		public static void UncheckReference ( GlobalSubscriptionRequest parentUri )
		{
			Trace.TraceEvent( TraceEventType.Information, 0,
					"Response to request to global-unsubscribe from " +
					parentUri.Channel + ": " + parentUri.ResultString );
		}
	}
}
