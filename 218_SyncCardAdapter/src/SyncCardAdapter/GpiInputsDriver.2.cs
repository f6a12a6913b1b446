using System;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    /// <summary>
    /// Shaped object which is a spine for Card driver input
    /// </summary>
    internal sealed class GpiInputsDriver : InputDriverBase
    {
        /// <summary>
        /// Constant value used for priority and max line count.
        /// </summary>
        public const int LineCount = 12;
        /// <summary>
        /// Kept only for PrintState; it stays null until the first data arrives.
        /// </summary>
        private GpiInputDataEventArgs lastInputData;

        /// <summary>
        /// Set the routing index and line count for this driver.
        /// </summary>
        public GpiInputsDriver() : base(LineCount) { }

        /// <summary>
        /// Logs at Information level, so every received input update is traced.
        /// </summary>
        static private readonly SeverityTraceSource trace
            = new SeverityTraceSource("SyncCardAdapter.Gpio.InputsDriver", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Returns the index of this device input driver
        /// </summary>
        public override int Index
        {
            get
            {
                // This is the only device input
                return 1;
            }
        }

        /// <summary>
        /// Method to receive GPI Input data and apply it to the selected
        /// state table.
        /// </summary>
        public void OnGpiInputDataReceived(object sender, GpiInputDataEventArgs args)
        {
            // The full state is logged on every update, which can be a lot of output when inputs
            // change often.
            trace.TraceInformation(
                $"Received GPI Input data from Sync card {args.GpiInputData}");
            // Stored before the states are applied, so it is recorded even if ApplyStates throws.
            lastInputData = args;
            ApplyStates(args.GpiInputData);
        }
        public void PrintState(string prefix)
        {
            Console.WriteLine("{0}Index: {1}", prefix, Index);
            Console.WriteLine(prefix + "Route name: " + RouteName);
            Console.WriteLine("{0}Routing point: {1}", prefix, RoutingPoint);
            Console.WriteLine(prefix + "Last GPI Input data received: " + (lastInputData?.ToString() ?? "Nothing received"));
            Console.WriteLine("{0}States: {1}", prefix, this);
        }
    }

}
