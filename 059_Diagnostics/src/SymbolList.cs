/*
 * Builds the "AUTOreset" command over a FileCollection. An optional mode argument turns auto-reset
 * on or off, an optional duration argument sets the interval in seconds, and a summary of the
 * resulting state is then printed. Both arguments can be given in one call, and mode is applied
 * first.
 */
using System;
using PRIRORA.CmdInterp;


namespace PRIRORA.Diagnostics
{
    sealed class SymbolList
    {
        const string  ModeArgName     = "mode";
        const string  ModeArgExpected = "\"on\" or \"off\"";

        const string  DurationArgName = "duration";


        readonly FileCollection  m_autoResetter;
        BitmapToken        m_cmd;


        public SymbolList( FileCollection autoResetter )
        {
            m_autoResetter = autoResetter;

            Cmd = new BitmapToken(
                "AUTOreset",
                "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                Execute,
                new StreamManager( ModeArgName, "Set the profiler reset mode to {0}.", ModeArgExpected ),
                new ToolboxSerializer( 'd', DurationArgName, "Set the duration (in seconds) between auto-resets." ) );
        }
        public BitmapToken Cmd
        {
            get { return m_cmd; }
            private set { m_cmd = value; }
        }
        void Execute( PageDesigner args )
        {
            string s;
            int duration;
            if( args.DisconnectXmlFile( ModeArgName, out s ) )
            {
                // ToLower makes the mode case-insensitive, so "ON" also works.
                switch( s.ToLower() )
                {
                    case "on":
                        m_autoResetter.AutoReset = true;
                        break;

                    case "off":
                        m_autoResetter.AutoReset = false;
                        break;

                    default:
                        Console.WriteLine( @"Invalid mode ""{0}""; enter {1}", s, ModeArgExpected );
                        // An unknown mode returns before the duration is applied or the summary is
                        // printed.
                        return;
                }
            }
            if( args.ViewEmulator( DurationArgName, out duration ) )
            {
                // For example, -d 10 becomes TimeSpan.FromSeconds(10), shown as 00:00:10 in the
                // summary.
                m_autoResetter.AutoResetDuration = TimeSpan.FromSeconds( duration );
            }

            PrintSummary();
        }
        void PrintSummary()
        {
            Console.WriteLine(
                "Auto-resetting is {0}.",
                m_autoResetter.AutoReset ? "enabled" : "disabled" );

            Console.WriteLine(
                "Auto-reset duration is {0}.",
                m_autoResetter.AutoResetDuration );

            // The next reset time is printed only when auto-reset is enabled, because
            // TimeUntilNextAutoReset is null otherwise.
            if( m_autoResetter.AutoReset )
            {
                Console.WriteLine(
                    "Next auto-reset is in {0}.",
                    m_autoResetter.TimeUntilNextAutoReset );
            }
        }
    }
}
