/*
 * Registers diagnostic commands with the shared command interpreter. The commands go under Router,
 * then ClientServices, in two sub-levels. SuppressCollapsing controls the collapse-suppression
 * flag, and RoutingQueryResult manages the trace filters for RoutingQueryResult. It then builds
 * the patch-routing diagnostics as well. Each level is found or created by name, so the hierarchy
 * is shared with any other code that uses the same names.
 */
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.ClientServices.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.PatchRouting.Diagnostics;

namespace PRIRORA.AudioServer
{
	public static class IoAndRoutingDiagnostics
	{
		public static void Initialise()
		{
			// The Router level is passed a null description and the ClientServices level is given
			// one.
			CmdLevel level = Singleton<Interp>.Instance.FindOrAddLevel("Router", null).FindOrAddLevel("ClientServices", "RoutingEngine ClientServices related commands");
			level.AddCmd(new ShowRoutingSessionsCommand("ShowRoutingSessions", "Shows active routing session IDs").Cmd);
		    // Each sub-level is attached to the ClientServices level, so its commands are reached
		    // as Router, ClientServices, SuppressCollapsing and then the command name.
		    CmdLevel suppressCollapsingLevel = level.FindOrAddLevel("SuppressCollapsing", "Control whether we ignore setting RoutingQueryResult.IsCollapsable flag.");
			suppressCollapsingLevel.AddCmd(new ShowSuppressCollapsingCommand("Show", "Show the current state of the SuppressCollapsing flag.").Cmd);
			suppressCollapsingLevel.AddCmd(new SetSuppressCollapsingCommand("SET", "Set the state of the SuppressCollapsing flag, usage: Set true|false (t|f).").Cmd);

			// The four filter commands share this level; AddAddress and AddProperty build up the
			// filters and ClearFilters empties both lists at once.
			CmdLevel queryResultFilters = level.FindOrAddLevel("RoutingQueryResult", "Commands related to tracing RoutingQueryResult property values changing.");
            queryResultFilters.AddCmd(new ShowRoutingQueryResultTraceFiltersCommand("Show", "Show the current state of the RoutingQueryResult trace filters.").Cmd);
			queryResultFilters.AddCmd(new AddRoutingQueryResultTraceFilterAddressCommand("AddAddress", "Add an address to filter RoutingQueryResult debug trace messages by.").Cmd);
			queryResultFilters.AddCmd(new AddRoutingQueryResultTraceFilterPropertyCommand("AddProperty", "Add a property to filter RoutingQueryResult debug trace messages by.").Cmd);
			queryResultFilters.AddCmd(new ClearRoutingQueryResultTraceFiltersCommand("ClearFilters", "Clears both address and property filters for debug tracing RoutingQueryResults.").Cmd);

		    // This runs after the ClientServices commands are registered.
		    PRIRORA.PatchRouting.Diagnostics.Init.Build();
		}
	}
}
