using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
	/// <summary>
	/// This is a command that is used to Start a Service Discovery Browse loop.
	/// </summary>
	internal class BrowseStartCommand
	{
		public BrowseStartCommand()
		{
		}
		/// <summary>
		/// This function builds the command that will be displayed to the user.
		/// </summary>
		/// <returns> The command that will be executed when the user chooses the command.</returns>
		internal CmdBase GetCmd()
		{
			// "STA" is the typed prefix. This starts a repeating browse timer on the shared
			// manager, which STOp stops.
			return new Cmd("STArt", "Start a Service Discovery Browse loop", this.Execute);
		}

		/// <summary>
		/// This function is called when the user chooses the command.
		/// It Starts a Service Discovery Browse loop.
		/// </summary>
		void Execute()
		{
			// The singleton manager owns the timer, so this command and STOp act on the same loop.
			ServiceDiscoveryManager.Instance.BrowseStartTimer();
		}
	}
}
