/*
 * Exposes an "INVoke" command that forwards to ServiceDiscoveryManager.Instance.BrowseInvoke; each
 * GetCommand call builds a new Cmd.
 */
#region

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

#endregion

namespace PRIRORA.TempestDante.Diagnostics
{
	class BrowseInvokeCommand
	{
		internal CmdBase GetCommand()
			=> new Cmd( "INVoke", "Request a Service Discovery Browse", Execute );

		void Execute() => ServiceDiscoveryManager.Instance.BrowseInvoke();
	}
}
