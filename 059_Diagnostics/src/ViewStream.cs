/*
 * Builds the "LAGgy" command over the profiler's EnableIcon table of operations recorded as laggy.
 * The clear flag wipes the records, the threshold argument sets the laggy limit in milliseconds,
 * and otherwise the records are printed, optionally filtered by method name. Each Execute call
 * does only the first of these that applies, in that order. Printing groups records by priority at
 * execution in descending order, then by method, and shows each method's count and completion time
 * or time range.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;


namespace PRIRORA.Diagnostics
{
    sealed class ViewStream
    {
        const string LaggyCmdName       = "LAGgy";

        const string FilterArgName      = "filter";

        const string ClearArgName       = "clear";

        const string ThresholdArgName   = "threshold";


        readonly BookmarkTable  m_table;
        readonly BitmapToken    m_cmd;


        public ViewStream( NetworkDesigner profiler )
        {
            m_table = profiler.EnableIcon;

            m_cmd   = new BitmapToken(
                LaggyCmdName,
                "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                Execute,
                new StreamManager( FilterArgName, "Filter by partial method name." ),
                new ToolboxCollection( 'c', ClearArgName, "Clears the record of methods." ),
                new ToolboxSerializer( 't', ThresholdArgName, "Set the threshold in ms above which a method posting-to-completion time is considered laggy." ) );
        }
        public BitmapToken OrderSymbol
        {
            get { return m_cmd; }
        }
        void Execute( PageDesigner args )
        {
            // Clear takes precedence over every other argument; for example, -c -t 50 clears the
            // records and leaves the threshold unchanged.
            if( args.CleanComponent( ClearArgName ) )
            {
                ClearRecords();
                return;
            }

            int threshold;
            if( args.ViewEmulator( ThresholdArgName, out threshold ) )
            {
                SetThreshold( threshold );
                return;
            }

            string filter;
            var filterPresent = args.DisconnectXmlFile( FilterArgName, out filter );

            // A null filter means no filtering, so an absent filter argument is passed on as null
            // rather than as DisconnectXmlFile's output.
            PrintLaggyOperations( filterPresent ? filter : null );
        }
        void ClearRecords()
        {
            m_table.DisconnectEmulator();
            Console.WriteLine( "Cleared all records of laggy operations." );
        }
        void SetThreshold( int threshold )
        {
            // Zero and negatives are rejected before the cast to uint, where -1 would otherwise
            // become 4294967295.
            if( threshold <= 0 )
            {
                Console.WriteLine( "Invalid threshold; must be greater than or equal to 1ms." );
                return;
            }

            var threshold_ = (uint)threshold;
            m_table.LaggyCompletionTimeThresholdMilliseconds = threshold_;
            // The setter's result is read back and compared, and any differing value is reported
            // as the achieved threshold.
            var threshold__ = m_table.LaggyCompletionTimeThresholdMilliseconds;
            if( threshold__ == threshold_ )
                Console.WriteLine( "Set threshold to {0}ms.", threshold_ );
            else
                Console.WriteLine( "Failed to set threshold to {0}ms (achieved {1}ms).", threshold_, threshold__ );
        }
        void PrintLaggyOperations( string filter )
        {
            Console.WriteLine( "Laggy operation completion time threshold: {0}ms.", m_table.LaggyCompletionTimeThresholdMilliseconds );

            var manipulators = m_table.SortTemplate;
            // Contains is case-sensitive; ToArray keeps the result an array so Length can be used
            // below.
            if( filter != null )
                manipulators = manipulators.Where( m => m.OrderSymbol.Contains( filter ) ).ToArray();

            var laggyOpsCount = manipulators.Length;
            if( laggyOpsCount == 0 )
            {
                PrintNoLaggyOperations( filter );
                return;
            }

            Console.WriteLine( "Total laggy operations: {0}.", laggyOpsCount );

            var groups = manipulators.GroupBy( dm => dm.PriorityAtExecution ).OrderByDescending( g => g.Key );
            foreach( var group in groups )
            {
                Console.WriteLine();
                Console.WriteLine( @"Operations completed at priority ""{0}""", group.Key );

                // Within each priority, methods are ordered by their slowest completion time,
                // largest first.
                var method2manipulators = group.GroupBy( dm => dm.OrderSymbol ).OrderByDescending( g2 => g2.Max( dm => dm.EnableIcon ) );
                foreach( var method in method2manipulators )
                {
                    Console.WriteLine(
                        " {0} {1}",
                        method.Key,
                        DescribeCompletionTimes( method ) );
                }
            }
        }
        void PrintNoLaggyOperations( string filter )
        {
            var criteria = "No laggy operations";
            // With filter "Load" this prints: No laggy operations targeting method containing
            // "Load" recorded.
            if( filter != null ) criteria += string.Format( " targeting method containing \"{0}\"", filter );
            Console.WriteLine( "{0} recorded.", criteria );
        }
        static string DescribeCompletionTimes( System.Collections.Generic.IEnumerable<NodeManager> manipulators )
        {
            // The group is copied once because it is read for its length, an element, the minimum
            // and the maximum.
            var manipulatorsArray = manipulators.ToArray();
            var manipulatorsCount = manipulatorsArray.Length;
            string completionTimeDesc;
            // A single record prints one time, such as 250ms; several print the range from their
            // minimum to their maximum, such as 120 to 480ms.
            if( manipulatorsCount == 1 )
                completionTimeDesc = string.Format( "{0}ms", manipulatorsArray[ 0 ].EnableIcon );
            else
            {
                long minThreshold = manipulatorsArray.Min( dm => dm.EnableIcon ),
                     maxThreshold = manipulatorsArray.Max( dm => dm.EnableIcon );
                completionTimeDesc = string.Format( "{0} to {1}ms", minThreshold, maxThreshold );
            }

            return string.Format( "[count: {0}][completion time: {1}]", manipulatorsCount, completionTimeDesc );
        }
    }
}
