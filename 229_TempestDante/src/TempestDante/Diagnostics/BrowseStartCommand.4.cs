/*
 * Exposes a "STArt" command that forwards to ServiceDiscoveryManager.Instance.BrowseStartTimer;
 * each GetCommand call builds a new Cmd.
 */
#region

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

#endregion

namespace PRIRORA.TempestDante.Diagnostics
{
	class BrowseStartCommand
	{
		internal CmdBase GetCommand()
			=> new Cmd( "STArt", "Start a Service Discovery Browse loop", Execute );

		void Execute() => ServiceDiscoveryManager.Instance.BrowseStartTimer();
	}
}
