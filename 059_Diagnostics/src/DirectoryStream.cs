/*
 * Wraps a start command whose AspectResolver calls Execute. Execute returns silently when the
 * shared GroupList is already running; otherwise it calls RemoveTreeNode and prints success or
 * failure from its boolean result.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
	/// <summary>Start command.</summary>
	internal sealed class DirectoryStream
	{
		/// <summary>Information about runs.</summary>
		private readonly GroupList runInfo;
		/// <summary>Standard command instance.</summary>
		private AspectResolver cmd;

		public DirectoryStream(GroupList runInfo)
		{
			this.runInfo = runInfo;
			this.Cmd = new AspectResolver(
				"START",
				"Starts profiling.",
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
			// A repeated start prints nothing and leaves the current run untouched.
			if (this.runInfo.IsRunning)
			{
				// Not to double start if already running.
				return;
			}

			// Start.
			Console.WriteLine(
				this.runInfo.RemoveTreeNode()
				? "Dispatcher profiling started."
				: "Failed to start dispatcher profiling.");
		}
	}
}
