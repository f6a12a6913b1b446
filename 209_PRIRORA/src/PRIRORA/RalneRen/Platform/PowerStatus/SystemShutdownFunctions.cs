/*
 * Creates the power-status and shutdown-request assigner functions, both per-console at regular 0
 * and index 0, without keeping references here.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Platform.PowerStatus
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
