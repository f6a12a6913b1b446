/*
 * Exposes one command level through both IProvidesCmdLevel and IProvidesBlacklightCmdLevel, so
 * consumers of either contract get the same value.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.ConsoleIO.Diagnostics;

using CmdLevel = PRIRORA.CmdInterp.CmdLevel;
using PRIRORA.Blacklight.GenericControl.Diagnostics;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesCmdLevel))]
	[Export(typeof(IProvidesBlacklightCmdLevel))]
	sealed class AddinOptionsConditionInfo : IProvidesCmdLevel, IProvidesBlacklightCmdLevel
	{
		/// <summary>
		/// Read from ioCommandLevel only once, in the constructor, and never reassigned.
		/// </summary>
		readonly CmdLevel cmdLevel;

		[ImportingConstructor]
		AddinOptionsConditionInfo(IoCommandLevel ioCommandLevel)
		{
			this.cmdLevel = ioCommandLevel.CmdLevel;
		}

		CmdLevel IProvidesCmdLevel.CmdLevel
		{
			get { return cmdLevel; }
		}

		CmdLevel IProvidesBlacklightCmdLevel.CmdLevel
		{
			get { return cmdLevel; }
		}
	}
}
