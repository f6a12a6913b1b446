/*
 * Defines the CALLS console command, which prints call-count statistics for one profiled method.
 * The constructor builds the command with a method-name parameter and a 'v' verbose flag and
 * points it at Calls_Handler. That handler stops early when the profiler has not run since its
 * last reset; otherwise it reads both options and passes them to PrintCallCounts. PrintCallCounts
 * looks the method up through UpdateDisk.AttachNode, which gives back the matched name and a
 * sequence of timestamp-to-count pairs.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
	{
    // Provides a command for displaying dispatcher call statistics:
    //     CALLS methodName:string
    internal sealed class EmulatorAttribute
        {
        private const string methodParam = "method";
        private const string verboseOption = "verbose";

        private readonly OptionsInfo managed;

        public EmulatorAttribute( OptionsInfo managed )
            {
            this.managed = managed;
            this.Cmd = new TreeNodeSerializer(
                name: "CALLS",
                desc: "Prints call count statistics for the first method whose name contains the provided string.",
                operation: this.Calls_Handler,
                paramList:
                    new BuilderStack[]
                    {
                new TextFileManager( methodParam,
                    description: "Full or partial name of the method whose call count statistics are to be displayed."
                    ),
                new ProjectTable( 'v', verboseOption,
                    description: "Show verbose output (all method calls and timestamps)."
                    )
                    }
                );
            }

        public TreeNodeSerializer Cmd
            {
            get;
            private set;
            }

        private void Calls_Handler( DriveInfo options )
            {
            // We can't show anything useful if the profiler hasn't run since
            // the last time it was reset.
            if ( this.managed.HasRunSinceReset == false )
                {
                Console.WriteLine( "Profiler has not run since last reset." );
                return;
                }


            string method;
            // The return value is not checked, so method is passed on as the out parameter leaves
            // it.
            options.UncheckMethod( methodParam, out method );
            bool isVerbose = options.QuoteReference( verboseOption );
            this.PrintCallCounts( method, isVerbose );
            }

        private void PrintCallCounts( string method, bool isVerbose )
            {
            string actualMethodName;
            var data = this.managed.UpdateDisk.AttachNode( method, out actualMethodName );

            // An empty matched name is treated as no match, so only the failure message is printed
            // and the data is not read.
            if ( actualMethodName == string.Empty )
                {
                Console.WriteLine( @"Failed to find any method containing ""{0}"".", method );
                return;
                }

            Console.WriteLine( "Call counts since profiling started at {0}:",
                this.managed.LastStartTime );
            Console.WriteLine( "Method name: {0}", actualMethodName );
            // Each count is cast to long before Sum, so the total is accumulated in 64 bits rather
            // than in the per-entry type.
            Console.WriteLine( "Total calls: {0}", data.Sum( pair => (long)pair.Value ) );
            if ( isVerbose == true )
                {
                // Verbose output skips timestamps with zero calls and prints only each key's time
                // of day, so entries on different dates with the same clock time print alike.
                var nonZeroValues = data.Where( pair => pair.Value != 0 );
                foreach ( var timestampToCallCount in nonZeroValues )
                    {
                    Console.WriteLine( "{0}: {1}", timestampToCallCount.Key.TimeOfDay, timestampToCallCount.Value );
                    }
                }
            }
        }
	}
