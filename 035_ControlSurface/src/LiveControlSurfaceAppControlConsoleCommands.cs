/*
 * Keeps a static LiveControlSurfaceApp instance and reruns its Main with the given arguments when
 * RestartApp is called.
 */
using PRIRORA.RalneRen.Platform;

namespace ControlSurface
{
    class LiveControlSurfaceAppControlConsoleCommands
    {
        private static readonly LiveControlSurfaceApp s_app = new LiveControlSurfaceApp();

        private static void RestartApp(string[] args)
        {
            s_app.Main(args);
        }
    }
}
