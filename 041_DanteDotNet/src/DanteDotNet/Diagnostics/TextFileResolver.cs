/*
 * Provides the "KeepAlive" command, which lists, adds or removes devices held by the keep-alive
 * server of the primary ConMon client. One shared instance is built by composition. It takes the
 * server from the primary client when one exists, or waits for the ClientAvailable event
 * otherwise. Each command run checks that a server was obtained and then picks one action from the
 * arguments given. Listing can be narrowed by a case-insensitive part of the device name and shows
 * each device's network status.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ICommand))]
	sealed class TextFileResolver : ICommand {

		private const string firstPathAndurlInstance = "Interact with the keep-alive server of the primary ConMon client.";
		private const string cancelInstanceAndurlInstance = "deviceName";
		private const string keywordsMapAndurlInstance = "addDevice";
		private const string currentNamesAndurlInstance = "removeDevice";

		/// <summary>
		/// Stays null until a primary client is known; every action checks or relies on it.
		/// </summary>
		private KeepaliveServer dataTokenAndurlInstance = null;

		[ImportingConstructor]
		private TextFileResolver(IProvidesPrimaryClient sortedFiles) {
			var program = sortedFiles.Client;
			if (program == null) {
				sortedFiles.ClientAvailable += this.GeneratePackageAndJoinDirectory;
			}
			else {
				this.AddDriveAndJoinDirectory(program);
			}
		}

		#region ICommand implementation

		void ICommand.AddToLevel(CmdLevel level) {

			level.AddCmd(new Cmd("KeepAlive", firstPathAndurlInstance, this.RemoveBitmapAndJoinDirectory,
				new OptionalArgument(cancelInstanceAndurlInstance, "Name of a device to filter by or configure."),
				new SwitchArgument('a', keywordsMapAndurlInstance, "Add a specific device to keep-alive."),
				new SwitchArgument('r', currentNamesAndurlInstance, "Remove a specific device from keep-alive.")));
		}

		#endregion

		private void AddDriveAndJoinDirectory(Client client) {
			this.dataTokenAndurlInstance = client.KeepaliveServer;
		}

		private void GeneratePackageAndJoinDirectory(object sender, EventArgs e) {
			// The sender must be the IProvidesPrimaryClient that raised ClientAvailable; its
			// Client is read again at that moment.
			this.AddDriveAndJoinDirectory(((IProvidesPrimaryClient)sender).Client);
		}

		/// <summary>
		/// Order of checks decides the action: no device name lists every device, -a adds, -r
		/// removes, and a name alone filters the list. With both switches present only the add
		/// runs.
		/// </summary>
		private void RemoveBitmapAndJoinDirectory(UserArgumentValues sortedFiles) {
			if (this.dataTokenAndurlInstance == null) {
				Console.WriteLine("KeepaliveServer is not available in current environment.");
				return;
			}

			if (!sortedFiles.GetValueForArgument(cancelInstanceAndurlInstance, out string firstPath)) {
				this.DisableBookmarkAndJoinDirectory(null);
				return;
			}

			if (sortedFiles.ArgumentIsPresent(keywordsMapAndurlInstance)) {
				this.ListAndJoinDirectory(firstPath);
				return;
			}

			if (sortedFiles.ArgumentIsPresent(currentNamesAndurlInstance)) {
				this.ProcessCommandAndJoinDirectory(firstPath);
				return;
			}

			this.DisableBookmarkAndJoinDirectory(firstPath);
		}

		private void ListAndJoinDirectory(string sortedFiles) {

			// Skips the add when the device is already monitored, so no duplicate is requested.
			if (this.dataTokenAndurlInstance.IsMonitoringDevice(sortedFiles)) {
				Console.WriteLine("Keep-alive is already being performed for \"{0}\".", sortedFiles);
				return;
			}

			Console.WriteLine("{0} \"{1}\" to keep-alive.", (this.dataTokenAndurlInstance.StartMonitoringDevice(sortedFiles) ? "Successfully added" : "Failed to add"), sortedFiles);
		}

		private void ProcessCommandAndJoinDirectory(string sortedFiles) {

			// Only a monitored device can be removed; otherwise a notice is printed.
			if (!this.dataTokenAndurlInstance.IsMonitoringDevice(sortedFiles)) {
				Console.WriteLine("Keep-alive is not being performed for \"{0}\".", sortedFiles);
				return;
			}

			Console.WriteLine("{0} \"{1}\" from keep-alive.", (this.dataTokenAndurlInstance.StopMonitoringDevice(sortedFiles) ? "Successfully removed" : "Failed to remove"), sortedFiles);
		}

		/// <summary>
		/// A null or empty filter lists all devices. Otherwise both sides are lowercased, so "AMP"
		/// matches "Amp-2".
		/// </summary>
		private void DisableBookmarkAndJoinDirectory(string sortedFiles) {

			var projectOverview = this.dataTokenAndurlInstance.DeviceNames;

			// Checked before filtering, so an empty server and an unmatched filter print different
			// messages.
			if (projectOverview.Length == 0) {

				Console.WriteLine("Not performing keep-alive for any devices.");
				return;
			}

			if (!string.IsNullOrEmpty(sortedFiles)) {
				sortedFiles = sortedFiles.ToLower();
				projectOverview = projectOverview.Where(projectName => projectName.ToLower().Contains(sortedFiles)).ToArray();
			}

			if (projectOverview.Length == 0) {

				Console.WriteLine("Not performing keep-alive for any devices as specified.");
				return;
			}

			Console.WriteLine(new Tabulator<string>(
				new ColumnDefinition<string>("name", projectName => projectName),
				new ColumnDefinition<string>("status", this.DisposeResourceAndJoinDirectory))
				.Tabulate(projectOverview));
		}

		/// <summary>
		/// Asks the server for the status of one device, once per table row.
		/// </summary>
		private object DisposeResourceAndJoinDirectory(string sortedFiles) {
			return this.dataTokenAndurlInstance.GetDeviceNetworkStatus(sortedFiles);
		}
	}
}
