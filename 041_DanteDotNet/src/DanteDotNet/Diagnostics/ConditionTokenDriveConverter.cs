/*
 * Implements the Devices command, which lists browsed devices and narrows them by optional name,
 * device ID, Dante-enabled and invalidation filters. The handler starts from either the valid or
 * the invalidated device set and chains each active filter as a deferred LINQ Where. It then sorts
 * the result by name and passes the array to DevicesPrinter. The constants are the argument keys,
 * shared by the declaration and the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SolteRen.Browsing;

using SolteRen;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class ConditionTokenDriveConverter : Command
	{
		private const string nameToken = "name";
		private const string reasonCount = "deviceId";
		private const string syncObjectLength = "all";
		private const string activeKeywords = "verbose";
		private const string activeNames = "invalidated";

		public override Cmd Cmd
		{
			get
			{
				return new Cmd("Devices",
									  "Print information about devices discovered on the Dante network",
									  DeployCommand,
									  new OptionalArgument(nameToken, "Partial or whole device name to filter by (case insensitive)."),
									  new SwitchValueArgument('d',
															  reasonCount,
															  "Partial or whole device ID to filter by (case insensitive on hex characters)."),
									  new SwitchArgument('a', syncObjectLength, "All devices (not just Dante-enabled)."),
									  new SwitchArgument('v', activeKeywords, "Display verbose information about devices."),
									  new SwitchArgument('i',
														 activeNames,
														 "Invalidated devices, i.e. once valid but since reported missing by the browser."));
			}
		}

		private void DeployCommand(UserArgumentValues nameToken)
		{
			IEnumerable<Device> names;
			// The -i switch replaces the starting set instead of filtering it, so valid and
			// invalidated devices are never listed together.
			if (nameToken.ArgumentIsPresent(activeNames))
			{
				Console.WriteLine("Filtering by invalidation status.");
				names = Device.GetAllInvalidatedDevices();
			}
			else
			{
				names = Device.GetAllValidDevices();
			}

			// The class name is needed because the handler's parameter shadows the constant of the
			// same name. Matching is a substring test on lowercased text, so "amp" matches a
			// device named "Stage-AMP-01".
			if (nameToken.GetValueForArgument(ConditionTokenDriveConverter.nameToken, out string name))
			{
				string nameFilter = name.ToLower();
				Console.WriteLine("Filtering by device name \"{0}\".", nameFilter);
				names = names.Where(cleanAspectName => cleanAspectName.Name.ToLower().Contains(nameFilter));
			}

			if (nameToken.GetValueForArgument(reasonCount, out string id))
			{
				string idFilter = id.ToLower();
				Console.WriteLine("Filtering by partial device ID \"{0}\".", idFilter);
				names = names.Where(
									cleanAspectName =>
									{
										// A device whose ID comes back null is dropped whenever an
										// ID filter is given.
										var deviceId = cleanAspectName.SafelyGetDeviceId();
										return (deviceId != null) && deviceId.ToString().ToLower().Contains(idFilter);
									});
			}

			if (!nameToken.ArgumentIsPresent(syncObjectLength))
			{
				names = names.Where(device => device.IsDanteEnabled);
			}

			bool showDetails = nameToken.ArgumentIsPresent(activeKeywords);

			// ToArray runs the whole deferred chain once, so the "Filtering by" messages print
			// before any device is evaluated.
			var array = names.OrderBy(device => device.Name, NaturalSortComparer.Ascending).ToArray();
			DevicesPrinter.PrintDevices(array, showDetails);
		}
	}
}
