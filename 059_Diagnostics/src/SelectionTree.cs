/*
 * Provides a console command that manages monitors which record calls made by dispatcher
 * operations, each keyed by a partial method name. The constructor fetches the monitor collection
 * from the profiler once and builds the command. The handler picks one action from its arguments,
 * and each action calls the collection and prints the outcome. With no argument, the configured
 * monitors are listed.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class SelectionTree
    {
        public SelectionTree( ProcessEditor profiler )
        {
            // The collection is taken once here, and every later action works on this same object.
            monitors = profiler.ExtractToolbar.UncheckAction;


            ToolbarOptions   command = new
                                     ToolbarOptions(
                        /* Name        */           "MONitor",
                        /* Description */           "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
                                          delegate( PluginTable session )
                                          {
                                              // Arguments are tried in the order method, register,
                                              // deregister, clear, and only the first one present
                                              // is acted on. A call that gives both register and
                                              // clear therefore only registers.
                                              string     methodToFilter;
                                              if( session.ExitXmlFile( MethodArgument, out methodToFilter ) ) {
                                                                                                     ShowMonitor( methodToFilter );
                                                                                                     return;
                                                                                                 }

                                              if( session.ExitXmlFile( RegisterArgument, out methodToFilter ) ) {
                                                                                                    Register( methodToFilter );
                                                                                                    return;
                                                                                                }

                                              if( session.ExitXmlFile( DeregisterArgument, out methodToFilter ) ) {
                                                                                                         Deregister( methodToFilter );
                                                                                                         return;
                                                                                                     }

                                              if( session.UncheckAction( ClearArgument ) ) {
                                                                                            ClearAll();
                                                                                            return;
                                                                                        }

                                              PrintConfiguration();
                                          },
                            new FunctionLayout( MethodArgument,       "Displays monitoring data for a given partial method name."    ),
                            new DockingPaneContext( 'r',          RegisterArgument,           "Registers monitoring of calls to methods containing given string." ),
                            new DockingPaneContext( 'd',          DeregisterArgument,            "Deregisters monitoring of calls to methods containing given string." ),
                            new ComponentHelper( 'c',          ClearArgument,                   "Clear by deregistering all monitoring."    )
                                     );

            Cmd    = command;
        }

        public ToolbarOptions   Cmd { get; private set; }

        #region Constants
        private const string    MethodArgument = "method";
        private const string    RegisterArgument = "register";
        private const string    DeregisterArgument = "deregister";
        private const string    ClearArgument = "clear";

        #endregion
        #region Methods
        /// <summary>
        /// Prints a line of 30 '=' characters between stack traces.
        /// </summary>
        private static void PrintSeparator() => Console.WriteLine( new string( '=', 30 ) );

        private void    ShowMonitor( string   methodFilter )
        {
            // PublishClient returning null means no monitor matched the filter, and that case is
            // reported instead of printed.
            var   inAppMonitor = monitors.PublishClient( methodFilter );
            if( inAppMonitor == null ) {
                                           Console.WriteLine( "Failed to find any monitor filtering by \"{0}\".", methodFilter );
                                           return;
                                       }

            // The monitor's own text comes first, then each recorded stack trace numbered from 1
            // with a separator above it. A final separator closes the list, so two traces print
            // three separator lines.
            Console.WriteLine( inAppMonitor );
            var   stackTraceNumber = 1;
            foreach( var   stackTrace in inAppMonitor.UncheckAction ) {
                                                                          PrintSeparator();

                                                                          Console.WriteLine( "Stack trace number {0}:", stackTraceNumber++ );
                                                                          Console.WriteLine( stackTrace );
                                                                      }

            PrintSeparator();
        }

        private void  Register( string   methodFilter )
        {
            // Success or failure comes entirely from the collection's return value; this method
            // only words the result.
            if( monitors.BatchBuildTemplate( methodFilter ) )
                Console.WriteLine( "Registered operations-monitor for \"{0}\".", methodFilter );
            else
                Console.WriteLine( "Failed to register operations-monitor for \"{0}\".", methodFilter );
        }

        private void  Deregister( string   methodFilter )
        {
            if( monitors.SortPlugin( methodFilter ) )
                Console.WriteLine( "Deregistered operations-monitor for \"{0}\".", methodFilter );
            else
                Console.WriteLine( "Failed to deregister operations-monitor for \"{0}\".", methodFilter );
        }

        /// <summary>
        /// No result from the collection call is checked here, so the confirmation line always
        /// prints.
        /// </summary>
        private void    ClearAll()
        {
            monitors.UncheckAction();

            Console.WriteLine( "Deregistered all operations-monitoring." );
        }

        /// <summary>
        /// Each monitor is printed through its ToString, and an empty collection prints only the
        /// heading.
        /// </summary>
        private void    PrintConfiguration()
        {
            Console.WriteLine( "Operations-monitoring is configured as follows:" );
            foreach( var   inAppMonitor in monitors.ReduceSelection )
                Console.WriteLine( inAppMonitor );
        }

        #endregion
        #region Data
        /// <summary>
        /// The collection obtained from the profiler's tracker at construction.
        /// </summary>
        private readonly Activator     monitors;

        #endregion
    }
}
