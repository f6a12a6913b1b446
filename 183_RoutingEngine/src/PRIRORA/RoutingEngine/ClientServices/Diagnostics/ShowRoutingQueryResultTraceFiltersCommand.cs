/*
 * Console command that prints the two RoutingQueryResult trace filters: first the traced
 * addresses, then the set debug property flags. Each list is read under its own FilterDataLock
 * block, so another command can change the filters between the two lines.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.ClientServices.Diagnostics
{
	public class ShowRoutingQueryResultTraceFiltersCommand : CmdBase
	{
		private readonly Cmd cmd;

		public ShowRoutingQueryResultTraceFiltersCommand(string name, string help) : base(name, help)
		{
			cmd = new Cmd(Name, Help, Execute);
		}

		public Cmd Cmd => cmd;

		private static void Execute(UserArgumentValues arguments)
		{
			// i counts the addresses already printed, so the last one gets a newline instead of a
			// comma; for example, with 3 addresses the separators are ", ", ", ", "\n".
			var i = 0;
			Console.Write("Filter by addresses: ");

			lock (RoutingQueryResult.FilterDataLock)
			{
				if (RoutingQueryResult.AddressesToTrace.Count > 0)
				{
					foreach (Address address in RoutingQueryResult.AddressesToTrace)
					{
						// The FullyMasked address is printed by name rather than through its
						// normal text form.
						if (address == Address.FullyMasked)
						{
							Console.Write("Address.FullyMasked");
						}
						else
						{
							Console.Write(address);
						}

						if (i < RoutingQueryResult.AddressesToTrace.Count - 1)
						{
							Console.Write(", ");
						}
						else
						{
							Console.Write("\n");
						}
						i++;
					}
				}
				else
				{
					Console.Write("None\n");
				}
			}

			Console.Write("Filter by properties: ");
			lock (RoutingQueryResult.FilterDataLock)
			{
				// With no flags set, "None" is printed and the method returns; like the flag list,
				// this line ends without a newline.
				if (RoutingQueryResult.DebugPropertyFlags == RoutingQueryResult.DebugProperties.None)
				{
					Console.Write("None");
					return;
				}

				var firstIteration = true;
				// Walks every defined enum value except None and prints the values contained in
				// the flags, comma-separated; a combined member whose bits are all set is also
				// printed.
				foreach (RoutingQueryResult.DebugProperties debugProperty in Enum.GetValues(typeof(RoutingQueryResult.DebugProperties)))
				{
					if (debugProperty != RoutingQueryResult.DebugProperties.None &&
					    RoutingQueryResult.DebugPropertyFlags.HasFlag(debugProperty))
					{
						if (!firstIteration)
						{
							Console.Write(", ");
						}
						else
						{
							firstIteration = false;
						}

						Console.Write(debugProperty);
					}
				}
			}
		}
	}
}
