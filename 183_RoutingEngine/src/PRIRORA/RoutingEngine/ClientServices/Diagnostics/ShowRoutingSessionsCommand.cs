/*
 * Console command that prints two session registries, ManualRoutingQuerySession.SessionSubjects
 * and then RoutesQuerySession.QuerySessions. Each appears under a bracketed heading, with one
 * block per entry showing the key as the session ID and the value as the subjects.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace PRIRORA.RoutingEngine.ClientServices.Diagnostics
{
	public class ShowRoutingSessionsCommand : CmdBase
	{
		private readonly Cmd cmd;
		public ShowRoutingSessionsCommand(string name, string help) : base(name, help)
		{
			cmd = new Cmd(Name, Help, Execute);
		}

		public Cmd Cmd => cmd;

		private static void Execute(UserArgumentValues arguments)
		{
			Console.WriteLine("[ManualRoutingQuerySessions]");
			Console.WriteLine();
			// The registries are enumerated here without taking any lock.
			foreach (var session in ManualRoutingQuerySession.SessionSubjects)
			{
				Console.WriteLine($"Session ID: {session.Key}");
				// The value is string-concatenated, so its ToString decides what appears.
				Console.WriteLine("Subjects: " + session.Value);
				Console.WriteLine();
			}

			Console.WriteLine("[RoutesQuerySessions]");
			Console.WriteLine();
			foreach (var session in RoutesQuerySession.QuerySessions)
			{
				Console.WriteLine($"Session ID: {session.Key}");
				Console.WriteLine("Subjects: " + session.Value);
				Console.WriteLine();
			}
		}
	}
}
