using PRIRORA.CmdInterp;
using PRIRORA.OscControl.Diagnostics;

namespace PRIRORA.OscControl.Assigner.Diagnostics
{
	/// <summary>
	/// Registers commands in the OscControl diagnostics command level.
	/// </summary>
	static class DiagnosticsInit
	{
		/// <summary>
		/// Registers commands in the OscControl diagnostics command level.
		/// </summary>
		public static void Init()
		{
			// All four commands are added to the shared OSC diagnostics level; this must run after
			// that level exists.
			CmdLevel level = OscControlDiagnostics.OscCommandLevel;
			level.AddCmd(BuildDefaultDevicesCmd.Cmd);
			level.AddCmd(SendLisaSessionChangedNotificationCmd.Cmd);
			level.AddCmd(ShowOscDevicesCommand.Cmd);
			level.AddCmd(RequestSpacemapUpdateCmd.Cmd);
		}
	}
}
