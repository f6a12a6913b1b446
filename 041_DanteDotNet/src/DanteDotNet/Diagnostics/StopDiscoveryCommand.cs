/*
 * Asks the domain handler to stop automatic discovery of the Domain Manager, mirroring the start
 * command. It prints the outcome when the request's callback runs.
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

	internal sealed class StopDiscoveryCommand : Command
	{
		public StopDiscoveryCommand()
		{
		}

		public override Cmd Cmd
		{
			get
			{
				return new(keywords: "STOpDiscovery",
					           description: "Stop automatic discovery of DDM",
					           cmdDelegate: RunCommand);
			}
		}

		private void RunCommand()
		{
			DomainHandler domainHandler = DanteAPI.DomainHandler;

			DomainHandlerRequest request = new();
			// The callback prints the request's ToString form followed by succeeded or failed.
			request.Callback = (r) => Console.WriteLine("Request ({0}) {1}", r, r.WasSuccessful ? "succeeded" : "failed");
			domainHandler.RequestStopDiscovery(request);
		}
	}
}
