using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
	/// <summary>
	/// This is a command that is used to Request a Service Discovery Browse.
	/// </summary>
	internal class BrowseInvokeCommand
	{
		public BrowseInvokeCommand()
		{
		}
		/// <summary>
		/// This function builds the command that will be displayed to the user.
		/// </summary>
		/// <returns> The command that will be executed when the user chooses the command.</returns>
		internal CmdBase GetCmd()
		{
			// "INV" is the typed prefix. This requests a single browse, unlike the timer loop
			// started by STArt.
			return new Cmd("INVoke", "Request a Service Discovery Browse", this.Execute);
		}

		/// <summary>
		/// This function is called when the user chooses the command.
		/// It Requests a Service Discovery Browse.
		/// </summary>
		void Execute()
		{
			// The shared manager singleton is used, so the request acts on the process-wide
			// discovery state.
			ServiceDiscoveryManager.Instance.BrowseInvoke();
		}
	}
}
