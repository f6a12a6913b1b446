/*
 * Implements REQuests. For each routing device it prints the device on one line and then its
 * outstanding-request diagnostic string. The list can be narrowed with an optional partial name
 * filter.
 */
using System;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	sealed class RequestsCommand : Command
	{
		static readonly Argument nameFilterArg = new OptionalArgument("name", "Partial name filter.");

		public override Cmd Cmd
		{
			get { return new Cmd("REQuests", "Print outstanding routing API requests.", Execute, nameFilterArg); }
		}

		void Execute(UserArgumentValues args)
		{
			var matchingDevices = GetMatchingDevices(args);

			if(matchingDevices.Length == 0)
			{
				Console.WriteLine("No devices.");
				return;
			}

			foreach(var sbOutstanding in matchingDevices.Select(device => new StringBuilder().AppendLine(device + "").AppendLine(device.GetRequestsDiagnosticString())))
				Console.WriteLine(sbOutstanding);
		}

		static RoutingDevice[] GetMatchingDevices(UserArgumentValues args)
		{
			var filter = new NameFilter();
			var devices = RoutingDevice.All.AsEnumerable();

			// Without the optional argument, every device in RoutingDevice.All is kept. With it, a
			// device matches when either its name or its actual name contains the text; Contains
			// is case-sensitive, so "Amp" keeps "Stage Amp" but not "stage amp".
			if(args.GetValueForArgument(nameFilterArg.Name, out filter.partialName))
				devices = devices.Where(filter.Matches);

			// ToArray fixes the matching set, so Execute can test Length and then loop over the
			// same devices.
			return devices.ToArray();
		}

		sealed class NameFilter 
		{
			public string partialName;

			internal bool Matches(RoutingDevice device)
			{
				return device.Names.Name.Contains(this.partialName) || device.Names.ActualName.Contains(this.partialName);
			}
		}
	}
}
