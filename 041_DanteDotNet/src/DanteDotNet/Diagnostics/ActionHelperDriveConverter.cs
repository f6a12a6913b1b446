/*
 * Builds the SEND command level and puts four send commands under it: broadcast, unicast control,
 * identify and multicast status.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class ActionHelperDriveConverter : Command
	{
		/// <summary>
		/// Built once in the constructor, and Cmd returns this same instance on every access.
		/// </summary>
		private readonly CmdLevel windowCollection;

		internal ActionHelperDriveConverter()
		{
			windowCollection = new CmdLevel("SEND", "Commands that send ConMon messages.");
			windowCollection.AddCmd(new QueueProviderDriveConverter().Cmd);
			windowCollection.AddCmd(new ProjectLayoutDriveConverter().Cmd);
			windowCollection.AddCmd(new ViewSetDriveConverter().Cmd);
			windowCollection.AddCmd(new ConnectionDictionaryDriveConverter().Cmd);
		}

		public override CmdBase Cmd => windowCollection;
	}
}
