using System;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
	/// <summary>
	/// Offline setup diagnostic command.
	/// </summary>
	[System.ComponentModel.Composition.Export(typeof(IOfflineSetupCommand)), System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	internal sealed class ToolboxSiteConditionInfo : NetworkProviderConditionInfo, IOfflineSetupCommand
	{
		#region Implementation of IOfflineSetupCommand

		CmdBase IOfflineSetupCommand.BuildCmd()
		{
			return new Cmd(
				"DEASSIGN",
				"Unmakes an existing assignment between an offline configuration and a device.",
				DeassignConfiguration,
				new MandatoryArgument(
					NetworkProviderConditionInfo.wrapperSet,
					"UID (int) of the offline device configuration at which an assignment is to be unmade."));
		}

		#endregion

		/// <summary>
		/// Unmakes an assignment for the offline device configuration obtained from the command line.
		/// </summary>
		/// <param name="arguments">Command line arguments.</param>
		private void DeassignConfiguration(UserArgumentValues arguments)
		{
			int uid;
			// A missing or non-integer UID returns without a message of its own.
			if (!arguments.GetInt32ValueForArgument(NetworkProviderConditionInfo.wrapperSet, out uid))
			{
				return;
			}

			// Values outside the ushort range are rejected before the cast, so they cannot
			// unmake the link at another configuration.
			if (uid < ushort.MinValue || uid > ushort.MaxValue || !this.OfflineDevicesConfig.DeassignConfiguration((ushort)uid))
			{
				Console.WriteLine("Failed to unmake any assignment with UID {0}.", uid);

				return;
			}

			// Reports the typed integer; the configuration itself is kept, and only its device
			// link is removed.
			Console.WriteLine("Unmade assignment at {0}.", uid);
		}
	}
}
