/*
 * Exposes a single command level, read once from the I/O command level when the shared instance is
 * composed. It is returned through both the general and the Blacklight command-level interfaces,
 * so both kinds of consumer get the same value.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Diagnostics;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesCmdLevel))]
	[Export(typeof(IProvidesBlacklightCmdLevel))]
	internal sealed class IoCmdLevelProvider : IProvidesCmdLevel, IProvidesBlacklightCmdLevel
	{
		private readonly CmdLevel cmdLevel;

		[ImportingConstructor]
		private IoCmdLevelProvider(IoCommandLevel ioCommandLevel)
		{
			cmdLevel = ioCommandLevel.CmdLevel;
		}

		CmdLevel IProvidesCmdLevel.CmdLevel => cmdLevel;

		CmdLevel IProvidesBlacklightCmdLevel.CmdLevel => cmdLevel;
	}
}
