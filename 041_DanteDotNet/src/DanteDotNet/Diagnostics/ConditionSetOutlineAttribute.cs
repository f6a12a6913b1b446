/*
 * Adds the "STArtDiscovery" console command, which sends the domain handler a request to start
 * discovery and reports the outcome from the request's callback.
 */
using SolteRen.Domains;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Domains;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class ConditionSetOutlineAttribute : Command
	{
		#region private

		private void Execute()
		{
			// The result line comes only from the callback, so if the handler never invokes it,
			// nothing is printed.
			DanteAPI.DomainHandler.RequestStartDiscovery(new DomainHandlerRequest()
			{
				Callback = request => System.Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed")
			});
		}

		#endregion

		#region overridden

		public override Cmd Cmd
		{
			get
			{
				return new Cmd("STArtDiscovery", "Start automatic discovery of DDM", Execute);
			}
		}
		#endregion
	}
}
