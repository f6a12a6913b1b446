/*
 * Entry point that passes the command-line arguments to one static LiveControlSurfaceApp, which is
 * created before Main runs.
 */
namespace ControlSurface
{
    /// <summary>
    /// Application entry point
    /// </summary>
    internal class Program
    {
        private static readonly LiveControlSurfaceApp App = new LiveControlSurfaceApp();

        private static void Main(string[] args)
        {
            App.Main(args);
        }
    }
}
