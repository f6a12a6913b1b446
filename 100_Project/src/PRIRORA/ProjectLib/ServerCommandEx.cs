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
				return CommandType.CheckClientsUnsaved;
			if( type == typeof(LoadAllClientsCommand) )
				return CommandType.LoadAll;
			if( type == typeof(RestoreClientCommand) )
				return CommandType.RestoreClient;
			if( type == typeof(SaveAllClientsZipCommand) )
				return CommandType.SaveAll;
			if( type == typeof(SaveAllClientsBgndCommand) )
				return CommandType.SaveAllBgnd;
			if( type == typeof(ClearAllClientsCommand) )
				return CommandType.ClearAll;
			if( type == typeof(SafeShutdownAllClientsCommand) )
				return CommandType.SafeShutdownAll;
			if( type == typeof(CopyClientCommand) )
				return CommandType.CopyClient;
			if( type == typeof(ConsoleConfigurationWaitCommand) )
				return CommandType.ConsoleConfigWait;
			// Any ServerCommand type not listed here throws, so each new command class needs its
			// own branch.
			throw new ArgumentException(string.Format("GetCommandType: Unknown command type {0}", type), "myType");
		}
	}
}
