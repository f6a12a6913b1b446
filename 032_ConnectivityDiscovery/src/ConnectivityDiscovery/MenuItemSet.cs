/*
 * Adds a "Master" debug command level with three commands to the "Connectivity" level of the
 * shared Interp instance; each command runs a handler that makes one call on the
 * ServerToClientConnectivity passed to the constructor.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib {
	internal class MenuItemSet {
		private readonly ServerToClientConnectivity outputCollection;

		public MenuItemSet(ServerToClientConnectivity outputCollection) {
			this.outputCollection = outputCollection;

			// Registration happens during construction, so the commands are available as soon as
			// this object exists.
			PublishLine();
		}

		private void PublishLine() {
			CmdLevel c = new CmdLevel("Master", "Master Connectivity UI debug.");
			c.AddCmd(new Cmd("ShowAllClients", "Show all the authenticating FP clients we know about", RebuildServer));
			c.AddCmd(new Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", CheckDatabase));
			c.AddCmd(new Cmd("Slots", "Show current slots", SelectDockingPane));
			// The Master level is attached only after all three of its commands have been added.
			Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.").AddCmd(c);
		}


		private void RebuildServer() {
			outputCollection.DisableDirectory();
		}

		private void CheckDatabase() {
			outputCollection.JoinView();
		}
		private void SelectDockingPane() {
			Console.WriteLine("Slots:");
			outputCollection.ClientSlots.DisconnectBitmap();
		}
	}
}
