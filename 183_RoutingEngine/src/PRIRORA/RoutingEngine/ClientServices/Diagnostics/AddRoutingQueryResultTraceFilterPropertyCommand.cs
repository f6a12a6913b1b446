/*
 * Console command that ORs one named RoutingQueryResult.DebugProperties flag into the shared
 * RoutingQueryResult.DebugPropertyFlags filter. The constructor builds a Cmd whose mandatory
 * Property argument goes to the static Execute handler. Execute parses the name, rejects None, and
 * updates the flags under RoutingQueryResult.FilterDataLock, the same lock the clear and show
 * commands take.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.ClientServices.Diagnostics
{
	public class AddRoutingQueryResultTraceFilterPropertyCommand : CmdBase
	{
		private readonly Cmd cmd;
		public AddRoutingQueryResultTraceFilterPropertyCommand(string name, string help) : base(name, help)
		{
			cmd = new Cmd(Name, Help, Execute, new MandatoryArgument("Property", "Add a RoutingQueryResult.DebugProperties enum entry by name in string format, for example: SubjectIsRouted"));
		}

		public Cmd Cmd => cmd;

		private static void Execute(UserArgumentValues arguments)
		{
			if (!arguments.GetValueForArgument("Property", out string input))
			{
				Console.WriteLine("Argument 'Property' not present.");
				return;
			}

			// Parsing ignores case, so "subjectisrouted" matches SubjectIsRouted; an unknown name
			// falls through to the final else.
			if (Enum.TryParse(input, true, out RoutingQueryResult.DebugProperties newFlag))
			{
				if (newFlag != RoutingQueryResult.DebugProperties.None)
				{
					bool added = false;
					lock (RoutingQueryResult.FilterDataLock)
					{
						// The check and the OR share one lock, so the printed result matches what
						// actually changed.
						if (!RoutingQueryResult.DebugPropertyFlags.HasFlag(newFlag))
						{
							RoutingQueryResult.DebugPropertyFlags |= newFlag;
							added = true;
						}
					}

					if (added)
					{
						Console.WriteLine("Successfully added {0} to collection RoutingQueryResult.DebugPropertyFlags.", newFlag);
					}
					else
					{
						Console.WriteLine("RoutingQueryResult.DebugPropertyFlags already contains {0}.", newFlag);
					}
				}
				else
				{
					Console.WriteLine("Ignoring flag 'None' as it isn't a valid filter.");
				}
			}
			else
			{
				Console.WriteLine("RoutingQueryResult.DebugProperties enum does not contain name '{0}' .", input);
			}
		}
	}
}
