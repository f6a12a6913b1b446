/*
 * Wraps a stop command whose AspectResolver calls Execute. Execute returns silently when the
 * shared GroupList is not running; otherwise it calls CheckBuilder and prints success or failure
 * from its boolean result.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
	/// <summary>Stop command.</summary>
	internal sealed class DeploymentEventArgs
	{
		/// <summary>Information about runs.</summary>
		private readonly GroupList runInfo;
		/// <summary>Standard command instance.</summary>
		private AspectResolver cmd;

		public DeploymentEventArgs(GroupList runInfo)
		{
			this.runInfo = runInfo;
			this.Cmd = new AspectResolver(
				"STOP",
				"Stops profiling.",
				this.Execute);
		}

		public AspectResolver Cmd
		{
			get
			{
				return this.cmd;
			}
			private set
			{
				this.cmd = value;
			}
		}

		private void Execute()
		{
			// A repeated stop prints nothing at all, rather than a failure message.
			if (!this.runInfo.IsRunning)
			{
				// Not to double stop if already stopped.
				return;
			}

			// Stop.
			Console.WriteLine(
				this.runInfo.CheckBuilder()
				? "Dispatcher profiling stopped."
				: "Failed to stop dispatcher profiling.");
		}
	}
}
