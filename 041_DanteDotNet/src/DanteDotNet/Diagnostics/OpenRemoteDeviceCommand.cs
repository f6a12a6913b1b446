/*
 * Implements OPENRemote. It reads the device name and warns when no device in the browser's valid
 * devices has exactly that name. It then gets or opens a connection and prints the connection
 * state. The warning never stops the attempt, so a name the browser has not seen is still tried.
 */
using System;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	sealed class OpenRemoteDeviceCommand : Command
	{
		public override Cmd Cmd
		{
			get { return new Cmd("OPENRemote", "Open a connection to a remote device", Execute, CommonDiagnostics.MandatoryDeviceNameArg); }
		}

		void Execute(UserArgumentValues args)
		{
			string deviceName;
			args.GetValueForArgument("device name", out deviceName);
			WarnIfUnknownToBrowser(deviceName);

			var device = GetOrOpenConnectionToDevice(deviceName);
			if(device == null)
			{
				Console.WriteLine("Failed to open connection to \"{0}\".", deviceName);
				return;
			}
			Console.WriteLine("Connection to \"{0}\" is now in state: {1}.", deviceName, device.State);
		}

		void WarnIfUnknownToBrowser(string deviceName)
		{
			var matcher = new NameMatcher();
			matcher.name    = deviceName;
			var isKnownDeviceName = BrowserProvider.Instance.Browser.AllValidDevices.Any(matcher.Matches);

			if(!isKnownDeviceName) 
				Console.WriteLine("Warning: device \"{0}\" is unknown to the browser.", matcher.name);
		}

		sealed class NameMatcher 
		{
			public string name;

			/// <summary>
			/// Uses string.Equals, so the match is ordinal and case-sensitive: "Amp" does not match
			/// "amp".
			/// </summary>
			internal bool Matches(Device device)
			{
				return device.Name.Equals(this.name);
			}
		}
	}
}
