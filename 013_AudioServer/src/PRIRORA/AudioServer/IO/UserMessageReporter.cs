/*
 * Passes user messages straight to the status bar, asserting first that the message is not null.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.ProjectLib;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
 
namespace PRIRORA.AudioServer.IO
{
	public class UserMessageReporter : IReportsUserMessages
	{
		public UserMessageReporter()
		{
		}
 
		public void SendMessage(MsgEventArgs msg)
		{
			PriroraAssert.Assert(msg != null, "msg is null.");
			StatusBar.SendMessage(msg);
		}
	}
}
