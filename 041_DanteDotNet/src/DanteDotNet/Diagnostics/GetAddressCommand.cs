/*
 * Requests the address of the connected Domain Manager and prints it when the request's callback
 * runs.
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

	internal sealed class GetAddressCommand : Command
	{
		public GetAddressCommand()
		{
		}

		public override Cmd Cmd
		{
			get
			{
				return new(keywords: "GetAddress",
					           description: "Show the address of the connected Domain Manager",
					           cmdDelegate: RunCommand);
			}
		}

		private void RunCommand()
		{
			DomainHandler domainHandler = DanteAPI.DomainHandler;

			GetAddressRequest request = new();
			// D4 pads the port with leading zeros to at least four digits, so port 80 prints as
			// 0080 while 8000 prints unchanged.
			request.Callback = (r) => Console.WriteLine("Address is {0}:{1:D4}", r.HostnameOrIpAddress, r.Port);
			domainHandler.RequestGetAddress(request);
		}
	}
}
