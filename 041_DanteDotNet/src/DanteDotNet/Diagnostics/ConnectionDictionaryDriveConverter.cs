/*
 * Implements the STATus command, which sends optional data as a monitoring message on the
 * multicast channel through SearchPath in ResourceResolverDriveConverter.
 */
using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class ConnectionDictionaryDriveConverter : ResourceResolverDriveConverter
	{
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("STATus",
									  "Send a multicast status message using PRIRORA vendor ID, optionally with data.",
									  ReduceProcess,
									  OptionalDataArgument);
			}
		}

		private void ReduceProcess(UserArgumentValues nameToken)
		{
			SearchPath(ChannelType.Multicast, ExtractOptionalData(nameToken));
		}
	}
}
