/*
 * Maps a server command to its CommandType by its exact runtime type. Because the check uses type
 * equality and not "is", a class derived from a listed command gets no match.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
	public static class ServerCommandEx
	{
		// Return our typename as a CommandType enum type
		public static CommandType GetCommandType( this ServerCommand cmd )
		{
			Type type = cmd.GetType();
			if( type == typeof(CheckClientsUnsavedCommand) )
				return CommandType.CheckUnsaved;
			if( type == typeof(LoadAllClientsCommand) )
				return CommandType.UserLoad;
			if( type == typeof(RestoreClientCommand) )
				return CommandType.ClientRestore;
			if( type == typeof(SaveAllClientsZipCommand) )
				return CommandType.UserSave;
			if( type == typeof(SaveAllClientsBgndCommand) )
				return CommandType.BackgroundSave;
			if( type == typeof(ClearAllClientsCommand) )
				return CommandType.Clear;
			if( type == typeof(SafeShutdownAllClientsCommand) )
				return CommandType.SafeShutdown;
			if( type == typeof(CopyClientCommand) )
				return CommandType.ClientCopy;
			if( type == typeof(ConsoleConfigurationWaitCommand) )
				return CommandType.WaitForConsoleConfig;
			// Any command type not listed here throws ArgumentException, so each new command class
			// needs its own branch.
			throw new ArgumentException(string.Format("GetCommandType: Unknown command type {0}", type), "myType");
		}
	}
}
