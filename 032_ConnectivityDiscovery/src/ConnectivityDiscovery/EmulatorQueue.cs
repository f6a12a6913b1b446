/*
 * Builds a "Master" command level holding three console commands and attaches it under the
 * interpreter's "Connectivity" level. Each command handler forwards to a call on the connectivity
 * object passed to the constructor.
 */
using PRIRORA.CmdInterp;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.UtilsLib;

// ReSharper disable StringLiteralTypo

namespace PRIRORA.ConnectivityDiscoveryLib {

	internal class EmulatorQueue {
		private readonly ServerToClientConnectivity connectivity;

		public EmulatorQueue(ServerToClientConnectivity connectivity) {
			this.connectivity = connectivity;
			// Runs only after the field is assigned, because every registered handler reads
			// connectivity when it is invoked.
			RegisterCommands();
		}

		private void RegisterCommands() {
			CmdLevel c = new CmdLevel("Master", "Master Connectivity UI debug.");
			c.AddCmd(new Cmd("ShowAllClients", "Show all the authenticating FP clients we know about", ShowAllClients));
			c.AddCmd(new Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", ShowDisplayClients));
			c.AddCmd(new Cmd("Slots", "Show current slots", ShowSlots));
			Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.")
				.AddCmd(c);
		}

		private void ShowAllClients() {
			connectivity.ProcessDrive();
		}

		private void ShowDisplayClients() {
			connectivity.ConnectPane();
		}

		private void ShowSlots() {
			System.Console.WriteLine("Slots:");
			connectivity.ClientSlots.ConnectNode();
		}
	} // EmulatorQueue
}
