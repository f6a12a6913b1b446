/*
 * Implements the BROADcast command, which sends optional data as a monitoring message on the
 * broadcast channel through SearchPath in ResourceResolverDriveConverter.
 */
using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class QueueProviderDriveConverter : ResourceResolverDriveConverter
	{
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("BROADcast",
									  "Send a broadcast message using PRIRORA vendor ID, optionally with data.",
									  CloseBookmark,
									  OptionalDataArgument);
			}
		}

		private void CloseBookmark(UserArgumentValues nameToken)
		{
			SearchPath(ChannelType.Broadcast, ExtractOptionalData(nameToken));
		}
	}
}
