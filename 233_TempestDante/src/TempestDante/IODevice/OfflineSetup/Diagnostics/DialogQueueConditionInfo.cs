using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
	/// <summary>
	/// Offline setup diagnostic command.
	/// </summary>
	[Export(typeof(IOfflineSetupCommand)), PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DialogQueueConditionInfo : NetworkProviderConditionInfo, IOfflineSetupCommand
	{
		private readonly IConfiguresOfflineDevices offlineDevices;

		/// <summary>
		/// Exportable constructor.
		/// </summary>
		/// <param name="offlineDevices">Offline device configurations.</param>
		[ImportingConstructor]
		private DialogQueueConditionInfo(IConfiguresOfflineDevices offlineDevices)
		{
			this.offlineDevices = offlineDevices;
		}

		#region Implementation of IOfflineSetupCommand

		CmdBase IOfflineSetupCommand.BuildCmd()
		{
			return new Cmd(
				"DELete",
				"Deletes an existing device configuration (unmakes any link in the process).",
				DeleteConfiguration,
				new MandatoryArgument(
					NetworkProviderConditionInfo.wrapperSet,
					"UID (int) of the configuration to be deleted."));
		}

		#endregion

		/// <summary>
		/// Deletes the configuration specified by the command line arguments.
		/// </summary>
		/// <param name="arguments">Command line arguments.</param>
		private void DeleteConfiguration(UserArgumentValues arguments)
		{
			int uid;
			// Returns without a message when the argument is absent or not an integer, presumably
			// because the parser reports that itself.
			if (!arguments.GetInt32ValueForArgument(NetworkProviderConditionInfo.wrapperSet, out uid))
			{
				return;
			}

			// A UID outside the ushort range matches no configuration, so it is refused before
			// the cast to ushort.
			if (uid < ushort.MinValue || uid > ushort.MaxValue || !this.offlineDevices.DeleteConfiguration((ushort)uid))
			{
				Console.WriteLine("Failed to delete any device configuration with UID {0}.", uid);

				return;
			}

			// Reached only when the store reports success; the echoed value is the typed int, which
			// the range check above keeps equal to the ushort passed.
			Console.WriteLine("Deleted device configuration with UID {0}.", uid);
		}
	}
}
