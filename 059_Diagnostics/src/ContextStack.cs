/*
 * Provides a console command that reports, clears and tunes the record of dispatcher operations
 * whose time from posting to completion counted as laggy. The constructor takes the tracker from
 * the profiler and builds the command. The command's handler picks one action from the parsed
 * arguments. The tracker field is the only state the private methods share. Reporting reads the
 * tracker's recorded operations, can narrow them by a name substring, and prints them grouped
 * first by the priority they ran at and then by name.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ContextStack
    {
        /// <summary>
        /// The tracker is read from the profiler once here and kept in laggyTracker, and every
        /// later command works on that captured object.
        /// </summary>
        public  ContextStack( ProcessEditor profiler )
        {
            laggyTracker = profiler.ExtractToolbar;


            ToolbarOptions   command = new
                                     ToolbarOptions(
                        /* Name        */           CommandName,
                        /* Description */           "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
                                          delegate( PluginTable session )
                                          {
                                              // Arguments are checked in a fixed order and the
                                              // first match wins: clear, then threshold, then the
                                              // report. A call that gives both clear and threshold
                                              // therefore only clears.
                                              if( session.UncheckAction( ClearArgument ) ) {
                                                                                            ClearRecords();
                                                                                            return;
                                                                                        }

                                              int       milliseconds;
                                              // ShowDevice yields the threshold as an int through
                                              // its out parameter, and range checking is left to
                                              // SetThreshold.
                                              if( session.ShowDevice( ThresholdArgument, out milliseconds ) ) {
                                                                                                    SetThreshold( milliseconds );
                                                                                                    return;
                                                                                                }

                                              string    method;
                                              // When the filter argument is absent, null is passed
                                              // on, and ReportLaggyOperations treats null as no
                                              // filtering.
                                              var       hasMethod = session.ExitXmlFile( FilterArgument, out method );

                                              ReportLaggyOperations( hasMethod  ?  method  : null );
                                          },
                            new FunctionLayout( FilterArgument,    "Filter by partial method name." ),
                            new ComponentHelper( 'c',    ClearArgument,         "Clears the record of methods."  ),
                            new DockingPaneContext( 't',     ThresholdArgument,    "Set the threshold in ms above which a method posting-to-completion time is considered laggy." )
                                     );

            SortVector   = command;
        }

        public  ToolbarOptions    SortVector { get; private set; }

        #region Constants
        private const string    CommandName = "LAGgy";

        private const string    FilterArgument = "filter";
        private const string    ClearArgument = "clear";
        private const string    ThresholdArgument = "threshold";

        #endregion
        #region Methods
        private void    ClearRecords()
        {
            laggyTracker.SortVector();

            Console.WriteLine( "Cleared all records of laggy operations." );
        }

        /// <summary>
        /// Rejecting zero and negative values keeps the cast from int to uint below from wrapping;
        /// without the check, -5 would become 4294967291.
        /// </summary>
        private void  SetThreshold( int   milliseconds )
        {
            if( milliseconds <= 0 ) {
                                  Console.WriteLine( "Invalid threshold; must be greater than or equal to 1ms." );
                                  return;
                              }

            var       threshold         = ( uint ) milliseconds;
            laggyTracker.LaggyCompletionTimeThresholdMilliseconds = threshold;
            // Reading the value back and comparing it lets the command report the stored value
            // whenever it differs from the one assigned.
            var       achievedThreshold = laggyTracker.LaggyCompletionTimeThresholdMilliseconds;

            if( achievedThreshold == threshold )
                Console.WriteLine( "Set threshold to {0}ms.", threshold );
            else
                Console.WriteLine( "Failed to set threshold to {0}ms (achieved {1}ms).", threshold, achievedThreshold );
        }

        private void    ReportLaggyOperations( string   filter )
        {
            Console.WriteLine( "Laggy operation completion time threshold: {0}ms.", laggyTracker.LaggyCompletionTimeThresholdMilliseconds );

            var       operations  = laggyTracker.ExitXmlFile;
            // The filter is an ordinal, case-sensitive substring match on each operation's name,
            // so the filter "Render" keeps "OnRender" but not "onrender".
            if( filter != null )
                operations = ( from operation in operations
                               where operation.SortVector.Contains( filter )
                               select operation ).ToArray();

            var       operationCount = operations.Length;
            // An empty result, whether nothing was recorded or the filter removed everything, ends
            // in a single explanatory line from ReportNone.
            if( operationCount == 0 ) {
                                        ReportNone( filter );
                                        return;
                                      }

            Console.WriteLine( "Total laggy operations: {0}.", operationCount );

            // Priority groups are printed from the highest enum value down, so Send comes before
            // Background.
            var       operationsGroupsByPriority = from     operation in operations
                                                   group    operation by operation.PriorityAtExecution into g
                                                   orderby  g.Key descending
                                                   select   g;

            foreach( var   group in operationsGroupsByPriority ) {
                                                                     Console.WriteLine();

                                                                     Console.WriteLine( "Operations completed at priority \"{0}\"", group.Key );

                                                                     // Within one priority, operations with the same name
                                                                     // share a line, and the lines are ordered by their
                                                                     // slowest completion time, longest first.
                                                                     var   operationsGroupedByName = from     operation in @group
                                                                                                     group    operation by operation.SortVector into g
                                                                                                     orderby  g.Max( item => item.ExtractToolbar ) descending
                                                                                                     select   g;
                                                                     foreach( var   nameGroup in operationsGroupedByName )
                                                                         Console.WriteLine( " {0} {1}", nameGroup.Key, DescribeCompletionTimes( nameGroup ) );
                                                                 }
        }

        /// <summary>
        /// Builds "No laggy operations targeting method containing "Foo" recorded." when filter is
        /// "Foo", and the same line without the middle clause when filter is null.
        /// </summary>
        private void  ReportNone( string   filter )
        {
            var       msg = "No laggy operations";

            if( filter != null )
                msg += string.Format( " targeting method containing \"{0}\"", filter );

            Console.WriteLine( "{0} recorded.", msg );
        }

        /// <summary>
        /// Materialises the group once so that the count, Min and Max don't enumerate it
        /// repeatedly. One operation of 25 gives "[count: 1][completion time: 25ms]"; three
        /// operations of 12, 30 and 40 give "[count: 3][completion time: 12 to 40ms]".
        /// </summary>
        private static string   DescribeCompletionTimes( System.Collections.Generic.IEnumerable<TemplateTable> operations )
        {
            var       sample = operations.ToArray();
            var       count  = sample.Length;
            var       range  = ( count == 1 )   ?   string.Format( "{0}ms", sample[0].ExtractToolbar )
                                                :   string.Format( "{0} to {1}ms", sample.Min( operation => operation.ExtractToolbar ),
                                                                                   sample.Max( operation => operation.ExtractToolbar ) );
            return  string.Format( "[count: {0}][completion time: {1}]", count, range );
        }

        #endregion
        #region Data
        /// <summary>
        /// The tracker taken from the profiler; it supplies the recorded operations and holds the
        /// threshold.
        /// </summary>
        private readonly ReferenceStream     laggyTracker;

        #endregion
    }
}
