/*
 * Asks DanteAPI's domain handler to stop automatic Domain Manager discovery with a new request.
 * The outcome arrives later through ReportResult.
 */
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
internal sealed class StopDiscoveryCommand : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
{
	public StopDiscoveryCommand()
	{
	}

	public override PRIRORA.CmdInterp.Cmd Cmd
	{
		get
		{
			return new PRIRORA.CmdInterp.Cmd("STOpDiscovery", "Stop automatic discovery of DDM", StopDiscovery);
		}
	}

	private void StopDiscovery()
	{
		PRIRORA.DanteDotNet.Domains.DomainHandler domainHandler = PRIRORA.DanteDotNet.DanteAPI.DomainHandler;
		SolteRen.Domains.DomainHandlerRequest requestWithCallback = new SolteRen.Domains.DomainHandlerRequest();
		// The callback is attached before the request is handed over, so the result can always be
		// reported.
		requestWithCallback.Callback = ReportResult;
		domainHandler.RequestStopDiscovery(requestWithCallback);
	}

	private static void ReportResult(SolteRen.Domains.DomainHandlerRequest request)
	{
		// Prints the request's string form followed by "succeeded" or "failed" from WasSuccessful.
		Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed");
	}
}
}
