/*
 * Implements PING. It looks up an existing device, sends it a ping request, and prints the reply's
 * error string from the request callback. PingReplyPrinter keeps the device so that the callback,
 * which receives only the request, can print the device's actual name.
 */
using System;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	sealed class PingDeviceCommand : Command
	{
		public override Cmd Cmd
		{
			get
			{
				return new Cmd("PING", "Ping a Dante routing device", Execute, CommonDiagnostics.MandatoryDeviceNameArg);
			}
		}

		void Execute(UserArgumentValues args)
		{
			var printer    = new PingReplyPrinter();
			printer.device = GetExistingDeviceFromArg(args);
			if(printer.device == null) return;

			var request = new PingRequest();
			request.Callback = printer.OnReply;
			printer.device.Ping(request);
		}

		sealed class PingReplyPrinter 
		{
			public RoutingDevice device;

			internal void OnReply(PingRequest request)
			{
				Console.WriteLine("Ping reply from " + this.device.Names.ActualName + ": " + request.ErrorString);
			}
		}
	}
}
