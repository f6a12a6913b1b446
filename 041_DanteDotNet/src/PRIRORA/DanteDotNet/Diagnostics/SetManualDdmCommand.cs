/*
 * Sends a manual Domain Manager connection request, built from a hostname or IP address and a
 * port, to DanteAPI's domain handler. The outcome is printed later through the ReportResult
 * callback.
 */
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
internal sealed class SetManualDdmCommand : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
{
	public SetManualDdmCommand()
	{
	}

	public override PRIRORA.CmdInterp.Cmd Cmd
	{
		get
		{
			return new PRIRORA.CmdInterp.Cmd("SetManualDdm", "Manually configures a Domain Manager connection, bypassing discovery.", SetManualDdm, new PRIRORA.CmdInterp.Argument[] { new PRIRORA.CmdInterp.MandatoryArgument("HostnameOrIpAddress", "Hostname or IP address to connect to", Array.Empty<object>()), new PRIRORA.CmdInterp.MandatoryArgument("Port", "Port to connect to", Array.Empty<object>()) });
		}
	}

	private void SetManualDdm(PRIRORA.CmdInterp.UserArgumentValues args)
	{
		string value;
		// If the hostname argument cannot be read, the command returns silently.
		if (!args.GetValueForArgument("HostnameOrIpAddress", out value))
		{
			return;
		}
		uint value2;
		// A port that fails to parse or exceeds 65535 (for example 70000) is dropped without a
		// message. Port 0 passes this check.
		if (args.GetUInt32ValueForArgument("Port", out value2) && value2 <= ushort.MaxValue)
		{
			PRIRORA.DanteDotNet.Domains.DomainHandler domainHandler = PRIRORA.DanteDotNet.DanteAPI.DomainHandler;
			// The port is parsed as a 32-bit value and cast down once it is known to fit in 16 bits.
			SolteRen.Domains.SetManualDdmRequest requestWithCallback = new SolteRen.Domains.SetManualDdmRequest(value, (ushort)value2);
			// The callback is set before the request is submitted, so it is already in place when
			// the handler reports the outcome.
			requestWithCallback.Callback = ReportResult;
			domainHandler.RequestSetManualDdm(requestWithCallback);
		}
	}

	private static void ReportResult(SolteRen.Domains.SetManualDdmRequest request)
	{
		// Prints the request's string form followed by "succeeded" or "failed" from WasSuccessful.
		Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed");
	}
}
}
