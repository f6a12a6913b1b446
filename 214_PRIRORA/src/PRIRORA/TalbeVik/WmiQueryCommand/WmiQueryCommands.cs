/*
 * Registers a "WMIQuery" command group with one "RunQuery" command in the shared Interp, letting a
 * user run any WMI query string. AddCommands must be called before the command exists.
 * RunQueryCommand builds a WmiQuery from the argument, runs it and disposes it, without reading
 * the results itself.
 */
#region

using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.TalbeVik.WmiQueryCommand
{
	public static class WmiQueryCommands
	{
		#region Fields

		private static readonly SeverityTraceSource s_trace =
			new SeverityTraceSource("WmiQueryCommands", SourceLevels.Information);

		#endregion

		public static void AddCommands()
		{
			var wmi =
				new CmdLevel("WMIQuery", "Provides commands to run WMI queries.")
					.AddCmd(new Cmd("RunQuery", "Runs a WMI query.", RunQueryCommand,
						new OptionalArgument("QueryString", "The WMI query string.")));

			Singleton<Interp>.Instance.AddCmd(wmi);
		}

		private static void RunQueryCommand(UserArgumentValues c)
		{
			// QueryString is declared optional, so a missing value is handled here with a console
			// message instead of by the interpreter.
			if (!c.GetValueForArgument("QueryString", out string queryString))
			{
				Console.WriteLine("Please provide a query string.");
				return;
			}

			var query = new WmiQuery(queryString, s_trace);

			query.Run();

			query.Dispose();
		}
	}
}
