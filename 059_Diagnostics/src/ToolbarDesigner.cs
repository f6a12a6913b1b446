/*
 * Builds the "CALLS" command. Once the profiler has run since its last reset, it asks
 * ListReference.BuildAddin for the per-timestamp call statistics of a method matching the method
 * argument. It then prints the matched name and the total call count, and with the verbose flag
 * also each timestamp whose count is nonzero.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;


namespace PRIRORA.Diagnostics
{
    sealed class ToolbarDesigner
    {
        const string MethodArgName    = "method";

        const string VerboseArgName   = "verbose";


        readonly NetworkDesigner m_tableLibrary;
        BitmapToken        m_cmd;


        public ToolbarDesigner( NetworkDesigner profiler )
        {
            m_tableLibrary = profiler;
            Cmd = new BitmapToken(
                "CALLS",
                "Prints call count statistics for the first method whose name contains the provided string.",
                Execute,
                new EmulatorSet( MethodArgName, "Full or partial name of the method whose call count statistics are to be displayed." ),
                new ToolboxCollection( 'v', VerboseArgName, "Show verbose output (all method calls and timestamps)." ) );
        }
        public BitmapToken Cmd
        {
            get { return m_cmd; }
            private set { m_cmd = value; }
        }
        void Execute( PageDesigner args )
        {
            if( !m_tableLibrary.HasRunSinceReset )
            {
                Console.WriteLine( "Profiler has not run since last reset." );
                return;
            }

            string criteriaArg;
            args.DisconnectXmlFile( MethodArgName, out criteriaArg );
            var verbose = args.CleanComponent( VerboseArgName );

            PrintCallCounts( criteriaArg, verbose );
        }
        void PrintCallCounts( string criteriaArg, bool verbose )
        {
            var statistics = m_tableLibrary.ListReference.BuildAddin( criteriaArg, out var matchingMethodName );
            // BuildAddin signals no match through an empty matching name rather than through the
            // statistics, so the name is what gets checked.
            if( matchingMethodName == string.Empty )
            {
                Console.WriteLine( "Failed to find any method containing \"{0}\".", criteriaArg );
                return;
            }

            Console.WriteLine( "Call counts since profiling started at {0}:", m_tableLibrary.LastStartTime );
            Console.WriteLine( "Method name: {0}", matchingMethodName );
            // Each count is cast to long before summing, so the total is added up in 64 bits.
            Console.WriteLine( "Total calls: {0}", statistics.Sum( kvp => (long)kvp.Value ) );

            if( !verbose )
                return;

            foreach( var kvp in statistics.Where( kvp => kvp.Value > 0 ) )
            {
                // Only the time of day of each key is printed, so entries from different days look
                // alike.
                Console.WriteLine( "{0}: {1}", kvp.Key.TimeOfDay, kvp.Value );
            }
        }
    }
}
