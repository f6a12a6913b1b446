using System;

namespace LiveMeterDataManager
{
    /// <summary>
    /// The class represents the access point of the application.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The console application instance.
        /// </summary>
        static readonly MeterDataManagerConsoleApp application = new MeterDataManagerConsoleApp();
        /// <summary>
        /// The main entry point of the application.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        static void Main(String[] args)
        {
            // The static field has already built the application before Main runs, and every
            // command line argument is passed through to it unchanged.
            application.Main(args);
        }
    }
}
