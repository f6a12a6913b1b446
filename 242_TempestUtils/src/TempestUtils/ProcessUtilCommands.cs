using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestUtils
{
	/// <summary>
	/// Adds the process settings commands (Show, UtilsLibShow, Write) under the TempestUtils level of
	/// the command interpreter; an application's start calls AddCommands once.
	/// </summary>
	public static class ProcessUtilCommands
	{
		public static void AddCommands()
		{
			var level = Singleton<Interp>.Instance.FindOrAddLevel( "TempestUtils", "The process settings commands." );
			level.AddCmd( new ShowSettingsCommand().Cmd );
			level.AddCmd( new StoreEditorToolbarProvider().Cmd );
			level.AddCmd( new WriteSettingsCommand().Command );
		}
	}
}
