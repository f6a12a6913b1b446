/*
 * Entry point that forwards the command-line arguments to one statically created
 * LiveControlSurfaceApp.
 */
using PRIRORA.TempestAppInit;

namespace ControlSurface
{
    internal class Program
    {
        static readonly LiveControlSurfaceApp app = new LiveControlSurfaceApp();

        private static void Main(string[] args)
        {
            app.Main(args);
        }
    }
}
