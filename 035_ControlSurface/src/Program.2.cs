using PRIRORA.TempestUtils;

namespace ControlSurface
{
    /// <summary>
    /// Defines the <see cref="Program" />
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Program"/> class
        /// </summary>
        public Program()
        {
        }

        /// <summary>
        /// Defines the application instance
        /// </summary>
        private static readonly LiveControlSurfaceApp App = new LiveControlSurfaceApp();

        /// <summary>
        /// Runs the application with the given command-line arguments.
        /// </summary>
        /// <param name="args">The command-line arguments<see cref="string"/></param>
        private static void Main(string[] args)
        {
            // The static App field is initialised before Main runs, so all start-up is handed to
            // the console app framework.
            App.Main(args);
        }
    }
}
