/*
 * Builds the "STatus" command, which reports one of four profiler states and the times and
 * durations relevant to it. The states are never run, running, stopped after a run since the last
 * reset, and stopped with no run since the last reset. The start, stop and duration helpers print
 * a placeholder line when their value is null; the reset time is always printed.
 */
using System;
using PRIRORA.CmdInterp;


namespace PRIRORA.Diagnostics
{
    sealed class VectorHelper
    {
        readonly NetworkDesigner m_table;
        BitmapToken        m_cmd;


        public VectorHelper( NetworkDesigner profiler )
        {
            m_table = profiler;
            Cmd = new BitmapToken(
                "STatus",
                "Reports profiling status",
                Execute );
        }
        public BitmapToken Cmd
        {
            get { return m_cmd; }
            private set { m_cmd = value; }
        }
        void Execute()
        {
            // ViewSolution being false means the profiler never ran, so no times are printed at
            // all.
            if( !m_table.ViewSolution )
            {
                Console.WriteLine( "Dispatcher profiling has never run." );
                return;
            }

            if( m_table.IsRunning )
            {
                Console.WriteLine( "Dispatcher profiling is running." );
                PrintResetTime();
                PrintStartTime();
                PrintRunDuration();
                // Only the running case prints the reset duration taken from UnregisterReference.
                PrintResetDuration();
            }
            else if( m_table.HasRunSinceReset )
            {
                Console.WriteLine( "Dispatcher profiling is NOT running (has run since last reset)." );
                PrintResetTime();
                PrintStartTime();
                // The stop time is printed only in this stopped case.
                PrintStopTime();
                PrintRunDuration();
            }
            else
            {
                Console.WriteLine( "Dispatcher profiling is NOT running (has NOT run since last reset)." );
                PrintResetTime();
            }
        }
        void PrintStartTime()
        {
            var startTime = m_table.LastStartTime;
            if( startTime == null )
                Console.WriteLine( "No start time." );
            else
                Console.WriteLine( "Start time: {0}.", startTime.Value.TimeOfDay );
        }
        void PrintStopTime()
        {
            var stopTime = m_table.LastStopTime;
            if( stopTime == null )
                Console.WriteLine( "No stop time." );
            else
                Console.WriteLine( "Stop time: {0}.", stopTime.Value.TimeOfDay );
        }
        void PrintResetTime()
        {
            Console.WriteLine( "Reset time: {0}.", m_table.LastResetTime.TimeOfDay );
        }
        void PrintRunDuration()
        {
            var duration = m_table.ConnectOutline;
            if( duration == null )
                Console.WriteLine(  "No duration." );
            else
                Console.WriteLine( "Run duration: {0} ({1}).", duration.Value, ( m_table.IsRunning ? "ongoing" : "completed" ) );
        }
        void PrintResetDuration()
        {
            var autoResetDuration = m_table.UnregisterReference;
            if( autoResetDuration == null )
                Console.WriteLine(  "No duration." );
            else
                Console.WriteLine( "Reset duration: {0}.", autoResetDuration.Value );
        }
    }
}
