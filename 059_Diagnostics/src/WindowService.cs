/*
 * Defines the AUTOreset console command, which drives a MethodResolver. The handler applies an
 * optional mode, then an optional duration in seconds, and then prints the resolver's current
 * state. Because of this order, a call with no arguments shows only the summary. An unrecognized
 * mode prints an error and returns before the duration is applied or the state is shown.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
	{
    // Provides the AUTOreset command:
    //     mode - "on" or "off" to turn auto-resetting of Dispatcher profiling on/off
    //     duration int - The frequency in seconds of auto-resetting Dispatcher profiling
    internal sealed class WindowService
        {
        private const string modeParam = "mode";
        private const string modeValueDescription = @"""on"" or ""off""";
        private const string durationParam = "duration";

        private readonly MethodResolver methodResolver;

        public WindowService( MethodResolver methodResolver )
            {
            this.methodResolver = methodResolver;
            this.Cmd = new TreeNodeSerializer(
                name: "AUTOreset",
                desc: "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                operation: this.ManageReset,
                paramList:
                    new BuilderStack[]
                    {
                    new XmlFileStream( modeParam,
                        "Set the profiler reset mode to {0}.",
                        modeValueDescription
                        ),
                    new PartitionScope( 'd', durationParam,
                        description: "Set the duration (in seconds) between auto-resets."
                        )
                    }
                );
            }

        public TreeNodeSerializer Cmd
            {
            get;
            private set;
            }

        private void ManageReset( DriveInfo options )
            {
            string mode;
            int durationInSeconds;
            if ( options.UncheckMethod( modeParam, out mode ) == true )
                {
                // ToLower makes the mode case-insensitive, so "ON" and "Off" are both accepted.
                switch ( mode.ToLower() )
                    {
                    case "on":
                        this.methodResolver.AutoReset = true;
                        break;

                    case "off":
                        this.methodResolver.AutoReset = false;
                        break;

                    default:
                        Console.WriteLine( @"Invalid mode ""{0}""; enter {1}", mode, modeValueDescription );
                        return;
                    }
                }
            // The duration is applied whether or not a mode was given. For example, -d 60 sets a
            // 60-second interval and, if the timer is running, restarts its countdown.
            if ( options.ExitActivator( durationParam, out durationInSeconds ) == true )
                {
                this.methodResolver.ResetTime = TimeSpan.FromSeconds( durationInSeconds );
                }

            this.PrintState();
            }

        private void PrintState()
            {
            Console.WriteLine( "Auto-resetting is {0}.", this.methodResolver.AutoReset == true ? "enabled" : "disabled" );
            Console.WriteLine( "Auto-reset duration is {0}.", this.methodResolver.ResetTime );
            if ( this.methodResolver.AutoReset == true )
                {
                // Shown only while auto-reset is enabled, when NextReset is counted from the last
                // reset.
                Console.WriteLine( "Next auto-reset is in {0}.", this.methodResolver.NextReset );
                }
            }
        }
	}
