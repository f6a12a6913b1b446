/*
 * Registers a "Master" debug command level under the interpreter's "Connectivity" level, binding
 * three console commands to calls on one ServerToClientConnectivity instance.
 */
using PRIRORA.CmdInterp;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
	internal class ConnectivityDebugCommands
	{
		private readonly ServerToClientConnectivity connectivity;

		public ConnectivityDebugCommands(ServerToClientConnectivity connectivity)
		{
			this.connectivity = connectivity;
			// Registration runs in the constructor, so the commands exist as soon as an instance
			// is built and stay bound to this connectivity object.
			AddCommands();
		}

		private void AddCommands()
		{
			CmdLevel c = new CmdLevel("Master", "Master Connectivity UI debug.");
			c.AddCmd(new Cmd("ShowAllClients", "Show all the authenticating FP clients we know about", ShowAllClients));
			c.AddCmd(new Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", ShowDisplayClients));
			c.AddCmd(new Cmd("Slots", "Show current slots", ShowSlots));
			Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.").AddCmd(c);
		}

		private void ShowAllClients()
		{
			// Invokes UpdateStub on the held connectivity object.
			connectivity.UpdateStub();
		}

		private void ShowDisplayClients()
		{
			connectivity.ReplacePage();
		}

		private void ShowSlots()
		{
			System.Console.WriteLine("Slots:");
			// The header line is written first, then the slot collection prints its own contents.
			connectivity.ClientSlots.Print();
		}
	}
}
