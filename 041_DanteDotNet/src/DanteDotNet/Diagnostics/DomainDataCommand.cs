/*
 * Asks the domain handler for all domain data and prints it once the request's callback runs.
 * RunCommand only queues the request. The callback prints a count and then each domain, or prints
 * the handler state when no data came back.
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

	internal sealed class DomainDataCommand : Command
	{
		public DomainDataCommand()
		{
		}

		public override Cmd Cmd
		{
			get
			{
				return new(
                    keywords: "DomainData",
                    description: "Show domain data in domain handler",
                    cmdDelegate: RunCommand);
			}
		}

		private void RunCommand()
		{
			DomainHandler domainHandler = DanteAPI.DomainHandler;

			GetDomainDataRequest request = new();
            request.Callback = OnDomainDataReceived;
			domainHandler.RequestGetDomainData(request);
		}

		private void OnDomainDataReceived(GetDomainDataRequest request)
		{
			System.Collections.Generic.List<DanteDomainInfo> domains = request.DomainData;
			// A null list means no data was returned, and the handler state is printed to help
			// explain why. An empty list prints "Domains: 0" and nothing more.
			if(domains != null)
			{
				Console.WriteLine("Domains: {0}", domains.Count);
				foreach(DanteDomainInfo domain in domains)
				{
					Console.WriteLine();
					OutputDanteDomainInfoToConsole(domain);
				}
			}
			else
			{
				Console.WriteLine("No domain data returned");
				Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
			}
		}
	}
}
