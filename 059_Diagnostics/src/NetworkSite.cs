/*
 * Provides a console command that prints the profiler's current state and its timing. ReportStatus
 * reads the profiler's flags to choose one of four states: never run, running, stopped after
 * running since the last reset, or not run since the last reset. Each state prints a different set
 * of timing lines. Each Print helper reads one profiler value and prints a placeholder line when
 * that value is null.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class NetworkSite
    {
        public  NetworkSite( ProcessEditor profiler )
        {
            this.profiler = profiler;

            // This command's handler takes no session, unlike the commands that accept arguments.
            ToolbarOptions   command = new ToolbarOptions( "STatus", "Reports profiling status", ReportStatus );
            Cmd    = command;
        }

        public ToolbarOptions   Cmd { get; private set; }

        #region Methods
        private void    ReportStatus()
        {
            // The checks run in a fixed order and each branch returns, so only one state line is
            // printed.
            if( !profiler.CheckForm ) {
                                         Console.WriteLine( "Dispatcher profiling has never run." );
                                         return;
                                     }

            // While profiling runs, the stop time is left out and the reset duration is added.
            if( profiler.IsRunning ) {
                                        Console.WriteLine( "Dispatcher profiling is running." );

                                        PrintResetTime();
                                        PrintStartTime();
                                        PrintRunDuration();
                                        PrintResetDuration();
                                        return;
                                    }

            if( profiler.HasRunSinceReset ) {
                                             Console.WriteLine( "Dispatcher profiling is NOT running (has run since last reset)." );

                                             PrintResetTime();
                                             PrintStartTime();
                                             PrintStopTime();
                                             PrintRunDuration();
                                             return;
                                         }

            // Only the reset time is printed here, because nothing has started since that reset.
            Console.WriteLine( "Dispatcher profiling is NOT running (has NOT run since last reset)." );
            PrintResetTime();
        }

        private void    PrintStartTime()
        {
            // Only the time of day is printed, so the date part of the start time is not shown.
            var   startTime = profiler.LastStartTime;
            if( startTime == null ) {
                                        Console.WriteLine( "No start time." );
                                        return;
                                    }

            Console.WriteLine( "Start time: {0}.", startTime.Value.TimeOfDay );
        }

        private void    PrintStopTime()
        {
            var   stopTime = profiler.LastStopTime;
            if( stopTime == null ) {
                                       Console.WriteLine( "No stop time." );
                                       return;
                                   }

            Console.WriteLine( "Stop time: {0}.", stopTime.Value.TimeOfDay );
        }

        private void    PrintResetTime()
        {
            Console.WriteLine( "Reset time: {0}.", profiler.LastResetTime.TimeOfDay );
        }

        private void    PrintRunDuration()
        {
            var   duration = profiler.ReduceAssembly;
            if( duration == null ) {
                                       Console.WriteLine( "No duration." );
                                       return;
                                   }

            // The same duration value is labelled ongoing or completed depending on whether
            // profiling is still running at the moment of printing.
            Console.WriteLine( "Run duration: {0} ({1}).", duration.Value, profiler.IsRunning  ?  "ongoing"  :  "completed" );
        }

        private void    PrintResetDuration()
        {
            var   duration = profiler.TestDockingPane;
            if( duration == null ) {
                                       Console.WriteLine( "No duration." );
                                       return;
                                   }

            Console.WriteLine( "Reset duration: {0}.", duration.Value );
        }

        #endregion
        #region Data
        private readonly ProcessEditor     profiler;

        #endregion
    }
}
