/*
 * Points the domain handler at a Domain Manager given by host and port, bypassing discovery. It
 * prints whether the request succeeded once its callback runs.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;

	using PRIRORA.CmdInterp;
	using PRIRORA.DanteDotNet;
	using PRIRORA.DanteDotNet.Diagnostics.Domains;

	using SolteRen;
	using SolteRen.Domains;
	using PRIRORA.DanteDotNet.Domains;

	internal sealed class SetManualDdmCommand : Command
	{
		public SetManualDdmCommand()
		{
		}

		public override Cmd Cmd
		{
			get
			{
				return new Cmd(keywords: "SetManualDdm",
				               description: "Manually configures a Domain Manager connection, bypassing discovery.",
				               cmdDelegate: RunCommand,
				               new MandatoryArgument("HostnameOrIpAddress", "Hostname or IP address to connect to"),
				               new MandatoryArgument("Port", "Port to connect to"));
			}
		}

		private void RunCommand(UserArgumentValues args)
		{
			if(!args.GetValueForArgument("HostnameOrIpAddress", out string hostnameOrIpAddress))
			{
				return;
			}
			// The port is parsed as a uint first, so values above 16 bits can be caught with a
			// message rather than truncated by the ushort cast below.
			if(!args.GetUInt32ValueForArgument("Port", out uint port))
			{
				return;
			}
			// For example, 70000 is rejected with "Port 70000 is out of range (0-65535)" and no
			// request is sent; 0 is accepted.
			if(port > ushort.MaxValue)
			{
				Console.WriteLine("Port {0} is out of range (0-{1})", port, ushort.MaxValue);
				return;
			}

			DomainHandler domainHandler = DanteAPI.DomainHandler;

            // The port has been checked to fit in 16 bits, so the ushort cast keeps its value.
            SetManualDdmRequest request = new(hostnameOrIpAddress, (ushort)port);
            request.Callback = (r) => Console.WriteLine("Request ({0}) {1}", r, r.WasSuccessful ? "succeeded" : "failed");
            domainHandler.RequestSetManualDdm(request);
		}
	}
}
