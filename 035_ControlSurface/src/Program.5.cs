/*
 * Entry point that hands the command-line arguments to one statically created control surface app.
 */
namespace ControlSurface
{
    internal class Program
    {
        private static readonly LiveControlSurfaceApp app = new LiveControlSurfaceApp();

        #region Entry point

        private static void Main(string[] args)
        {
            app.Main(args);
        }

        #endregion
    }
}
