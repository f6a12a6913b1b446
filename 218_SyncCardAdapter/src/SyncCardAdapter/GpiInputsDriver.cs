/*
 * Receives GPI input data events from the sync card and applies their states through the base
 * input driver, to whose constructor it passes 12. OnGpiInputDataReceived logs each event, keeps
 * it as the latest, then calls ApplyStates with its data. Dump writes the index, route name,
 * routing point, latest event and current states to the console.
 */
using System;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;

namespace SyncCardAdapter
{
    internal sealed class GpiInputsDriver : InputDriverBase

    {
        public const int GpiCount = 12;

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SyncCardAdapter.Gpio.InputsDriver", SourceLevels.Information);
        private GpiInputDataEventArgs lastInputData;

        public GpiInputsDriver() : base(12)
        {

        }

        public override int Index => 1;

        public void OnGpiInputDataReceived(object sender, GpiInputDataEventArgs e)
        {
            Log.TraceInformation($"Received GPI Input data from Sync card {e.GpiInputData}");
            // The event is kept only so Dump can show it; until the first event arrives, Dump
            // prints "Nothing received".
            lastInputData = e;
            ApplyStates(e.GpiInputData);
        }

        public void Dump(string indent)
        {
            System.Console.WriteLine($"{indent}Index: {Index}");
            System.Console.WriteLine(indent + "Route name: " + RouteName);
            System.Console.WriteLine($"{indent}Routing point: {RoutingPoint}");
            System.Console.WriteLine(indent + "Last GPI Input data received: " + (lastInputData?.ToString() ?? "Nothing received"));
            System.Console.WriteLine($"{indent}States: {this}");
        }
    }
}
