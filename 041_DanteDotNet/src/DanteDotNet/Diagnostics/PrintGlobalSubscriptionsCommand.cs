/*
 * Implements a console command with no arguments. It walks every channel the global channel
 * subscriber reports in AllSubscriptions and prints whether IsGloballySubscribedToChannel reports
 * each one as subscribed.
 */
using System;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	/// <summary>
	/// Command to print the global ConMon channel subscriptions.
	/// </summary>
	internal sealed class PrintGlobalSubscriptionsCommand : Command
	{
		#region Public overriding instance properties

		public override CmdBase Cmd => new Cmd("PrintGlobal", "Print global ConMon channel subscriptions.",
		                                       PrintGlobalSubscriptions);

		#endregion

		#region Private instance methods

		private void PrintGlobalSubscriptions()
		{
			foreach (ChannelType channel in DanteAPI.ConMonClient.GlobalChannelSubscriber.AllSubscriptions)
			{
				// Subscription state is queried separately for each channel rather than assumed
				// from membership in AllSubscriptions.
				Console.WriteLine("Channel {0}, Subscribed {1}",
				                  channel,
				                  DanteAPI.ConMonClient.GlobalChannelSubscriber
				                          .IsGloballySubscribedToChannel(channel));
			}
		}
		#endregion
	}
}
