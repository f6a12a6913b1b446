/*
 * Implements OPENLocal, which starts building the local device and blocks on Wait until the task
 * finishes. A null result is reported as failure and any other result as success.
 */
using System;
using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	sealed class OpenLocalDeviceCommand : Command
	{
		public override Cmd Cmd
		{
			get
			{
				return new Cmd("OPENLocal", "Open a connection to the local device", Execute);
			}
		}

		void Execute()
		{
			var buildTask = DeviceFactory.BuildLocalDeviceAsync(null);
			buildTask.Wait();

			if(buildTask.Result == null)
			{
				Console.WriteLine("Failed to open connection to local device.");
				return;
			}
			Console.WriteLine("Successfully opened connection to local device.");
		}
	}
}
