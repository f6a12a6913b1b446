/*
 * Wraps a reset command. The constructor binds an AspectResolver to Execute with one mode option.
 * Execute either prints whether the shared GroupList's AutoResetter reports automatic or manual
 * mode, or calls AllocateXmlFile on it and confirms the reset.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
	/// <summary>Reset command.</summary>
	internal sealed class ComponentToken
	{
		/// <summary>Mode option.</summary>
		private const string ModeOption = "mode";

		/// <summary>Information about runs.</summary>
		private readonly GroupList runInfo;
		/// <summary>Standard command instance.</summary>
		private AspectResolver cmd;

		public ComponentToken(GroupList runInfo)
		{
			this.runInfo = runInfo;
			this.Cmd = new AspectResolver(
				"Reset",
				"Resets profiling.",
				this.Execute,
				new OptionsInvoker('m', ComponentToken.ModeOption, "Displays the reset mode."));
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

		private void Execute(ActivityContext context)
		{
			// The mode branch only reads state, so asking for the mode never resets the profiling
			// data.
			if (context.CloneLine(ComponentToken.ModeOption))
			{
				// Display mode.
				Console.WriteLine(
					"Reset mode is {0}.",
					(this.runInfo.AutoResetter.BuildSymbol ? "automatic" : "manual"));
			}
			else
			{
				// Reset.
				this.runInfo.AllocateXmlFile();
				Console.WriteLine("Reset Dispatcher profiling.");
			}
		}
	}
}
