/*
 * Registers a WMIQuery command level with the interpreter singleton holding RunQuery. That command
 * takes one mandatory QueryString argument, runs it as a WMI query and prints the results to the
 * console.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;


namespace PRIRORA.TalbeVik.Platform
{
	public static class WmiQueryCommands
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(WmiQueryCommands),
				SourceLevels.Information);

		public static void AddCommands()
		{
			CmdLevel cmdLevel = new CmdLevel("WMIQuery", "Provides commands to run WMI queries.");
			cmdLevel.AddCmd(
					new Cmd("RunQuery", "Runs a WMI query.",
							new CmdArgsDelegate(RunQuery),
							new Argument[] { new MandatoryArgument("QueryString", "The WMI query string.") }));
			Singleton<Interp>.Instance.AddCmd(cmdLevel);
		}

		private static void RunQuery(UserArgumentValues args)
		{
			// If the argument has no value, a console prompt is printed and no query runs.
			// Otherwise the query runs before its results are shown.
			if (!args.GetValueForArgument("QueryString", out string query))
			{
				Console.WriteLine("Please provide a query string.");
				return;
			}
			WmiQuery wmiQuery = new WmiQuery(query, trace);
			wmiQuery.Run();
			wmiQuery.ShowResultsToConsole();
		}
	}
}
