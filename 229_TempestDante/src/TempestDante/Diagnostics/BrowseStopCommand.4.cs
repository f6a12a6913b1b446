/*
 * Exposes a "STOp" command that forwards to ServiceDiscoveryManager.Instance.BrowseStopTimer; each
 * GetCommand call builds a new Cmd.
 */
#region

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

#endregion

namespace PRIRORA.TempestDante.Diagnostics
{
	class BrowseStopCommand
	{
		public CmdBase GetCommand()
			=> new Cmd( "STOp", "Stop a Service Discovery Browse loop", Execute );

		void Execute() => ServiceDiscoveryManager.Instance.BrowseStopTimer();
	}
}
