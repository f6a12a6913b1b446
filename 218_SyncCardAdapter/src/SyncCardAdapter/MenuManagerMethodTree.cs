/*
 * Drives twelve sync card outputs: UpdateHardware records the current States and forwards them to
 * the adapter's sync card, and DeployDomain prints this driver's routing details and states to the
 * console.
 */
using System;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
	internal sealed class MenuManagerMethodTree : OutputDriverBase
	{
		public const int Count = 12;
		private GpioCollection states;
		private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter;
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("SyncCardAdapterLib.Gpio.OutputsDriver", SourceLevels.Information);

		public MenuManagerMethodTree(PRIRORA.SyncCardAdapterLib.SyncCardAdapter outputCollection) : base(Count)
		{
			PriroraAssert.Assert(outputCollection != null);
			syncCardAdapter = outputCollection;
		}

		public override int Index => 1;

		protected override void UpdateHardware()
		{
			Trace.TraceInformation("Updating Sync card GPO states with " + States);
			// This is kept as the last-sent snapshot even when SyncCard is null and nothing
			// reaches hardware, and DeployDomain reports it.
			states = States;
			syncCardAdapter.SyncCard?.SendGpiOutputStates(states);
		}

		/// <summary>
		/// Each console line starts with the given prefix, for example an indent; "Nothing sent"
		/// appears while states is still null, before any hardware update.
		/// </summary>
		public void DeployDomain(string outputCollection)
		{
			Console.WriteLine($"{outputCollection}Index: {Index}");
			Console.WriteLine(outputCollection + @"Route name: " + ((IRoutable)this).RouteName);
			Console.WriteLine(@"{0}Routing point: {1}", outputCollection, ((IRoutable)this).RoutingPoint);
			Console.WriteLine(outputCollection + @"Last sent states: " + (states?.ToString() ?? "Nothing sent"));
			Console.WriteLine(@"{0}States: {1}", outputCollection, this);
		}
	}
}
