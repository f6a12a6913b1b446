namespace ConsoleRouting
{
	/// <summary>
	///   A component that is loaded when the server starts and registers the routing commands.
	/// </summary>
	[System.ComponentModel.Composition.Export (
		typeof (PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent)
		)]
	internal sealed class RoutingCommandsBootstrap :
		PRIRORA.UtilsLib.Platform.Composition.ServerBootstrapComponent
	{
		#region Construction

		private RoutingCommandsBootstrap ()
		{
			PRIRORA.CmdInterp.CmdLevel routingLevel =
				new PRIRORA.CmdInterp.CmdLevel (
					"ConsoleRouting",
					"Commands related to ConsoleRouting."
					);

			// The level has to be added to the interpreter so that the LOCKDOWN command below
			// becomes reachable under it.
			PRIRORA.UtilsLib.Singleton <PRIRORA.CmdInterp.Interp>.Instance.AddCmd (
					 routingLevel
					 );
			// Add commands.
			routingLevel.AddCmd (
				 new LockdownCommand (PRIRORA.SolraLor.NetManager.Instance).Command
				 );
		}

		#endregion Construction
	}
}
