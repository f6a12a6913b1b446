/*
 * Console command with no arguments that resets both RoutingQueryResult trace filters, emptying
 * AddressesToTrace and setting DebugPropertyFlags to None.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.ClientServices.Diagnostics
{
	public class ClearRoutingQueryResultTraceFiltersCommand : CmdBase
	{
		private readonly Cmd cmd;

		public ClearRoutingQueryResultTraceFiltersCommand(string name, string help) : base(name, help)
		{
			cmd = new Cmd(Name, Help, Execute);
		}

		public Cmd Cmd => cmd;

		private static void Execute(UserArgumentValues arguments)
		{
			// Both filters are reset in one locked block, so a reader holding FilterDataLock sees
			// both old values or both cleared.
			lock (RoutingQueryResult.FilterDataLock)
			{
				RoutingQueryResult.AddressesToTrace.Clear();
				RoutingQueryResult.DebugPropertyFlags = RoutingQueryResult.DebugProperties.None;
			}

			Console.WriteLine("Cleared AddressesToTrace and DebugPropertyFlags filters.");
		}
	}
}
