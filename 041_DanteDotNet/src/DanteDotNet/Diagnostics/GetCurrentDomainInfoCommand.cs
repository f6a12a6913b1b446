/*
 * Requests information about the current domain from the domain handler. The callback prints the
 * info, or prints the handler state when none came back.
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

	internal sealed class GetCurrentDomainInfoCommand : Command
	{
		public GetCurrentDomainInfoCommand()
		{
		}

		public override Cmd Cmd
		{
			get
			{
				return new(keywords: "GetCurrentDomainInfo",
					           description: "Gets info about the current domain",
					           cmdDelegate: RunCommand);
			}
		}

		private void RunCommand()
		{
			DomainHandler domainHandler = DanteAPI.DomainHandler;

			GetCurrentDomainInfoRequest request = new();
            // Output is produced only when the handler invokes this callback, not by RunCommand
            // itself.
            request.Callback = OnCurrentDomainInfoReceived;
			domainHandler.RequestGetCurrentDomainInfo(request);
		}

		private void OnCurrentDomainInfoReceived(GetCurrentDomainInfoRequest request)
		{
			// Null info leads to the fallback branch, which reports the handler State alongside
			// the message.
			if(request.CurrentDomainInfo != null)
			{
				OutputDanteDomainInfoToConsole(request.CurrentDomainInfo);
			}
			else
			{
				Console.WriteLine("No domain info returned");
				Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
			}
		}
	}
}
