using SolteRen.Domains;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class SolutionSerializerOutlineAttribute : Command
	{
		#region private

		/// <summary>
		/// Handles the actions for the SetManualDdm command. 
		/// </summary>
		/// <param name="args">
		/// A listing of all the values of command arguments from the command line.
		/// </param>
		private void Execute(UserArgumentValues args)
		{
			string hostnameOrIpAddress;
			uint port;
			// Both arguments must parse; if either fails, no request is sent and nothing is
			// printed.
			if (args.GetValueForArgument("HostnameOrIpAddress", out hostnameOrIpAddress) &&
			    args.GetUInt32ValueForArgument("Port", out port) && port <= ushort.MaxValue)
			{
				// Port is parsed as a 32-bit value and cast to ushort once it is known to fit.
				DanteAPI.DomainHandler.RequestSetManualDdm(new SetManualDdmRequest(hostnameOrIpAddress, (ushort) port)
				{
					Callback = request => System.Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed")
				});
			}
		}
		#endregion

		#region overriden

		/// <summary>
		/// <see cref="Command"/>
		/// </summary>
		public override Cmd Cmd
		{
			get
			{
				// Setting a manual Domain Manager bypasses discovery, so StartDiscovery and
				// StopDiscovery work independently of this.
				return new Cmd("SetManualDdm", "Manually configures a Domain Manager connection, bypassing discovery.", Execute,
					new MandatoryArgument("HostnameOrIpAddress", "Hostname or IP address to connect to"),
					new MandatoryArgument("Port", "Port to connect to"));
			}
		}
		#endregion
	}
}
