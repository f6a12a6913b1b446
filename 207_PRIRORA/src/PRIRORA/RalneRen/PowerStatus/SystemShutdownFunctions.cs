/*
 * Creates the power-status and shutdown-request functions per console, both with regular and index
 * 0; the new instances are not stored here.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.PowerStatus
{
	public static class SystemShutdownFunctions
	{
		public static void CreateShutdownFunctions()
		{
			new PowerStatusAssignerFunction("PowerManager.PowerStatus", AssignerRegularity.PerConsole, 0, 0);
			new SystemShutdownAssignerFunction("PowerManager.RequestShutdown", AssignerRegularity.PerConsole, 0, 0);
		}
	}
}
