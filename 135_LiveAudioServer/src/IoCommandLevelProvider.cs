/*
 * Hands out the CmdLevel of the single IoCommandLevel singleton through both the bulk IO and the
 * Blacklight command-level interfaces, so both consumers share one command level from one shared
 * exported instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.ConsoleIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Blacklight.GenericControl.Diagnostics;

namespace LiveAudioServer
{
	/// <summary>
	/// Provides ConsoleCommands for IO service.
	/// </summary>
	[Export(typeof(IProvidesBulkIoCmdLevel))]
	[Export(typeof(IProvidesBlacklightCmdLevel))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class IoCommandLevelProvider : IProvidesBulkIoCmdLevel, IProvidesBlacklightCmdLevel
	{
		CmdLevel IProvidesBulkIoCmdLevel.CmdLevel
		{
			get 
			{
				return Singleton<IoCommandLevel>.Instance.CmdLevel;  
			}
		}

		CmdLevel IProvidesBlacklightCmdLevel.CmdLevel
		{
			get 
			{
				return Singleton<IoCommandLevel>.Instance.CmdLevel;  
			}
		}
	}
}
