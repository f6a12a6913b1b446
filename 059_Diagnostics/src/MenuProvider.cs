/*
 * Defines the LAGgy console command over the profiler's ControlTree, which supplies the recorded
 * calls (QuoteReference) and a millisecond threshold. Each call of the handler performs only one
 * action, in a fixed order: the 'c' flag clears, otherwise a 't' value sets the threshold, and
 * only when neither is given are the calls listed. A filter can narrow that list. The listing
 * groups calls by PriorityAtExecution in descending key order, then by method name, with methods
 * ordered by their longest completion time. Each line shows a group's count and time range.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
	{
    internal sealed class MenuProvider
        {
        private const string filterOption = "filter";
        private const string clearOption = "clear";
        private const string thresholdOption = "threshold";

        private readonly ControlTree controlTree;

        public MenuProvider( OptionsInfo managedProfiler )
            {
            this.controlTree = managedProfiler.ShowXmlFile;
            this.Cmd = new TreeNodeSerializer(
                name: "LAGgy",
                desc: "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                operation: this.MenuProvider_Handler,
                paramList:
                    new BuilderStack[]
                    {
                new XmlFileStream( filterOption,
                    description: "Filter by partial method name."
                    ),
                new ProjectTable( 'c', clearOption,
                    description: "Clears the record of methods."
                    ),
                new PartitionScope( 't', thresholdOption,
                    description: "Set the threshold in ms above which a method posting-to-completion time is considered laggy."
                    ),
                    }
                );
            }

        public TreeNodeSerializer Cmd
            {
            get;
            private set;
            }

        private void MenuProvider_Handler( DriveInfo options )
            {
            bool isClear = options.QuoteReference( clearOption );
            // Clearing returns at once, so any threshold or filter given in the same command is
            // ignored.
            if ( isClear == true )
                {
                this.Clear();
                return;
                }

            int threshold;
            // Setting a threshold also ends the call, so the list is not printed alongside it.
            if ( options.ExitActivator( thresholdOption, out threshold ) == true )
                {
                this.UpdateThreshold( threshold );
                return;
                }

            string filter;
            bool isFiltered = options.UncheckMethod( filterOption, out filter );

            // A null filter means unfiltered, both for the listing and for the "none recorded"
            // message.
            this.PrintExporterCall( isFiltered ? filter : null );
            }

        private void Clear()
            {
            this.controlTree.CleanAddin();
            Console.WriteLine( "Cleared all records of laggy operations." );
            }

        private void UpdateThreshold( int newThreshold )
            {
            // Zero and negative values are rejected before the uint cast; without this check, for
            // example, -1 would become 4294967295.
            if ( newThreshold <= 0 )
                {
                Console.WriteLine( "Invalid threshold; must be greater than or equal to 1ms." );
                return;
                }

            uint newT = (uint)newThreshold;
            this.controlTree.LaggyCompletionTimeThresholdMilliseconds = newT;
            // Reads the stored value back and compares it with the request, so a mismatch is
            // reported with both numbers instead of as success.
            uint currentT = this.controlTree.LaggyCompletionTimeThresholdMilliseconds;
            if ( currentT == newT )
                {
                Console.WriteLine( "Set threshold to {0}ms.", newT );
                }
            else
                {
                Console.WriteLine( "Failed to set threshold to {0}ms (achieved {1}ms).", newT, currentT );
                }
            }

        private void PrintExporterCall( string filter )
            {
            Console.WriteLine( "Laggy operation completion time threshold: {0}ms.", this.controlTree.LaggyCompletionTimeThresholdMilliseconds );

            PackageFactory[] laggyCalls = this.controlTree.QuoteReference;

            if ( filter != null )
                {
                // The filter is a case-sensitive ordinal substring match on SortReference, so
                // "Render" does not match "render".
                laggyCalls = laggyCalls
                    .Where ( call => call.SortReference.Contains( filter ) )
                    .ToArray();
                }

            int laggyCallCount = laggyCalls.Length;

            if ( laggyCallCount == 0 )
                {
                this.PrintNoLaggyCalls( filter );
                return;
                }

            Console.WriteLine( "Total laggy operations: {0}.", laggyCallCount );

            // Nicely format the laggy operations for display.
            var laggyOpsByPriority = laggyCalls.GroupBy( call => call.PriorityAtExecution )
                .OrderByDescending( grp => grp.Key );

            foreach ( var opsByPriorityGroup in laggyOpsByPriority )
                {
                Console.WriteLine();
                Console.WriteLine(
                    @"Operations completed at priority ""{0}""",
                    opsByPriorityGroup.Key );

                // Within one priority, the method whose single slowest call took longest is
                // printed first.
                var opCompletionTimesByMethod = opsByPriorityGroup.GroupBy( call => call.SortReference )
                    .OrderByDescending( grp => grp.Max( call => call.ShowXmlFile ) );
                foreach ( var callGroupByMethod in opCompletionTimesByMethod )
                    {
                    Console.WriteLine(
                        " {0} {1}",
                        callGroupByMethod.Key,
                        FormatCompletionTimes( callGroupByMethod ) );
                    }
                }
            }

        private void PrintNoLaggyCalls( string filter )
            {
            // With a filter this yields, for example, No laggy operations targeting method
            // containing "Foo" recorded.
            string filterValidness = "No laggy operations";
            if ( filter != null )
                {
                filterValidness += string.Format( " targeting method containing \"{0}\"", filter );
                }

            Console.WriteLine( "{0} recorded.", filterValidness );
            }

        private static string FormatCompletionTimes( System.Collections.Generic.IEnumerable<PackageFactory> source )
            {
            var callArray = source.ToArray();
            int callCount = callArray.Length;

            string completionTimes;
            // A single call prints one time, for example "[count: 1][completion time: 40ms]".
            // Three calls of 30, 55 and 42 ms print "[count: 3][completion time: 30 to 55ms]".
            if ( callCount == 1 )
                {
                completionTimes = string.Format( "{0}ms", callArray[0].ShowXmlFile );
                }
            else
                {
                long minCompTime = callArray.Min( call => call.ShowXmlFile );
                long maxCompTime = callArray.Max( call => call.ShowXmlFile );
                completionTimes = string.Format( "{0} to {1}ms", minCompTime, maxCompTime );
                }
            return string.Format( "[count: {0}][completion time: {1}]", callCount, completionTimes );
            }
        }
	}
