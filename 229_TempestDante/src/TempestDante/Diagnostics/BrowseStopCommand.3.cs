using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
	/// <summary>
	/// This is a command that is used to Stop a Service Discovery Browse loop.
	/// </summary>
	internal class BrowseStopCommand
	{
		public BrowseStopCommand()
		{
		}
		/// <summary>
		/// This function builds the command that will be displayed to the user.
		/// </summary>
		/// <returns> The command that will be executed when the user chooses the command.</returns>
		public CmdBase GetCmd()
		{
			// "STO" is the typed prefix. This stops the timer loop that STArt started on the
			// shared manager.
			return new Cmd("STOp", "Stop a Service Discovery Browse loop", this.Execute);
		}

		/// <summary>
		/// This function is called when the user chooses the command.
		/// It Stops a Service Discovery Browse loop.
		/// </summary>
		void Execute()
		{
			// This acts on the singleton, so it stops the loop regardless of which command
			// instance started it.
			ServiceDiscoveryManager.Instance.BrowseStopTimer();
		}
	}
}
