/*
 * Holds the states of twelve GPI inputs reported by the sync card and makes them available for
 * routing and status printing. Data from the card arrives through OnGpiInputDataReceived, is
 * recorded, and is passed to the base class's ApplyStates. PrintStatus reports the index, routing
 * details, the last data and the current states.
 */
using System;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    sealed class GpioInputsDriver : InputDriverBase
    {
        public const int InputCount = 12;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardAdapter.Gpio.InputsDriver", System.Diagnostics.SourceLevels.Information);
        private GpiInputDataEventArgs lastInputData;

        /// <summary>
        /// The base is sized for InputCount inputs, the same twelve that GpioDeviceIOBuilder
        /// creates components for with the SFP and BNC styles.
        /// </summary>
        public GpioInputsDriver() : base(InputCount)
        {
        }

        public override int Index
        {
            get { return 1; }
        }

        public void OnGpiInputDataReceived(object sender, GpiInputDataEventArgs e)
        {
            trace.TraceInformation($"Received GPI Input data from Sync card {e.GpiInputData}");
            // Kept only for PrintStatus, which prints "Nothing received" until the first call
            // here.
            lastInputData = e;
            ApplyStates(e.GpiInputData);
        }

        public void PrintStatus(string indent)
        {
            Console.WriteLine($"{indent}Index: {Index}");
            Console.WriteLine(indent + "Route name: " + ((IRoutable)this).RouteName);
            Console.WriteLine($"{indent}Routing point: {((IRoutable)this).RoutingPoint}");
            Console.WriteLine(indent + "Last GPI Input data received: " + (lastInputData?.ToString() ?? "Nothing received"));
            Console.WriteLine($"{indent}States: {ToString()}");
        }
    }

}
