using System;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    /// <summary>
    /// G.P.O. states IO module for a syncSDI card.
    /// </summary>
    internal sealed class OutputsDriver : OutputDriverBase
    {
        /// <summary>
        /// Number of G.P.O. states
        /// <para>12 G.P.O. states</para>
        /// </summary>
        public const int GpoCount = 12;

        /// <summary>
        /// Holds the collection most recently handed to the card, or null until the first update;
        /// diagnostics report it as "Nothing sent" while null.
        /// </summary>
        private GpioCollection lastSentStates;
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SyncCardAdapterLib.Gpio.OutputsDriver", SourceLevels.Information);

        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter;

        /// <summary>
        /// G.P.O. states module for a syncSDI card.
        /// </summary>
        /// <param name="adapter">Reference to the hardware S.D.I. module (and version number) in use.</param>
        public OutputsDriver( PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter) :
            base( GpoCount)
        {
            // Every update and diagnostic reads through the adapter, so it is required here.
            PriroraAssert.Assert( adapter != null);

            this.adapter = adapter;
        }

        /// <summary>
        /// The G.P.O. states control module number
        /// </summary>
        public override int Index => 1;

        /// <summary>
        /// Updates the states to the hardware card.
        /// </summary>
        protected override void UpdateHardware()
        {
            //  output the G.P.O. states
            trace.TraceInformation( string.Format( "Updating Sync card GPO states with {0}", States));

            // The states are recorded before the send, so diagnostics show them as sent even when
            // no card is attached and the send below is skipped.
            lastSentStates = States;
            // With no card present the update is logged but goes nowhere; the states are not sent
            // again when a card appears later.
            adapter.SyncCard?.SendGpiOutputStates( lastSentStates);

        }

        /// <summary>
        /// Append the results of the diagnostics output.
        /// </summary>
        /// <param name="indent">Indentation string</param>
        public void WriteDiagnostics( string indent)
        {
            Console.WriteLine( string.Format( "{0}Index: {1}", indent, Index));
            Console.WriteLine( indent + "Route name: " + RouteName);
            Console.WriteLine( string.Format( "{0}Routing point: {1}", indent, RoutingPoint));
            Console.WriteLine( indent + "Last sent states: " + (lastSentStates?.ToString() ?? "Nothing sent"));
            // Prints this driver's own string form, which may differ from the last sent states.
            Console.WriteLine( string.Format( "{0}States: {1}", indent, this));
        }

    }
}
