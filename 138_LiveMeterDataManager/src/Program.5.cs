namespace LiveMeterDataManager
{
    using PRIRORA.RalneRen.AppInit;

    /// <summary>
    /// <see cref="Program"/> drives the execution of the Live Meter Data Manager.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The static initializer builds the app before Main runs.
        /// </summary>
        static LiveMeterDataManagerApp entryPoint = new LiveMeterDataManagerApp();

        static void Main(string[] args)
        {
            // All startup, including the configured init order, happens inside this call.
            entryPoint.Main(args);
        }
    }
}
