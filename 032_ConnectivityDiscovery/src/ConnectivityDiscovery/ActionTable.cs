/*
 * Registers a "Master" command level under the shared interpreter's "Connectivity" level, and its
 * three commands each forward to the ServerToClientConnectivity passed to the constructor.
 * Registration runs from the constructor, after the field is set.
 */
using PRIRORA.CmdInterp;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.UtilsLib;


namespace PRIRORA.ConnectivityDiscoveryLib {
	/// <summary>
	/// Command Interpreter commands
	/// </summary>
	internal class ActionTable {
		
		private readonly ServerToClientConnectivity connectivity;

		public ActionTable(ServerToClientConnectivity connectivity) {
			this.connectivity = connectivity;
			// Called after the assignment so every registered handler uses the instance just
			// stored.
			RegisterCommands();
		}

		private void RegisterCommands() {
			CmdLevel c = new CmdLevel("Master", "Master Connectivity UI debug.");
			c.AddCmd(new Cmd("ShowAllClients", "Show all the authenticating FP clients we know about", ShowAllClients));
			c.AddCmd(new Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display",
				ShowDisplayClients));
			c.AddCmd(new Cmd("Slots", "Show current slots", ShowSlots));
			// Master is nested under Connectivity, so these commands are reached through that
			// level.
			Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.").AddCmd(c);
		}

		private void ShowAllClients() {
			this.connectivity.RebuildControl();
        }

		private void ShowDisplayClients() {
			this.connectivity.ListConnection();
		}

		/// <summary>
		/// Prints a header before the slot listing.
		/// </summary>
		private void ShowSlots() {
			System.Console.WriteLine("Slots:");
			this.connectivity.ClientSlots.ListProcess();
		}
	}
}
