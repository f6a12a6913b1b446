/*
 * Builds the "Reset" console command over a NetworkDesigner. With the mode flag it only prints
 * whether the profiler's CopySolution has automatic or manual reset. Without the flag it calls
 * AddProcess on the profiler and reports that profiling was reset.
 */
using System;
using PRIRORA.CmdInterp;


namespace PRIRORA.Diagnostics
{
    sealed class AssistantHelper
    {
        const string       ModeArgName = "mode";


        readonly NetworkDesigner  m_table;
        BitmapToken        m_cmd;


        public AssistantHelper( NetworkDesigner profiler )
        {
            m_table = profiler;

            Cmd = new BitmapToken(
                "Reset",
                "Resets profiling.",
                Execute,
                new ToolboxCollection( 'm', ModeArgName, "Displays the reset mode." ) );
        }
        public BitmapToken Cmd
        {
            get { return m_cmd; }
            private set { m_cmd = value; }
        }
        void Execute( PageDesigner args )
        {
            // The mode flag returns early, so asking for the mode never triggers a reset.
            if( args.CleanComponent( ModeArgName ) )
            {
                Console.WriteLine(
                    "Reset mode is {0}.",
                    ( m_table.CopySolution.AutoReset ? "automatic" : "manual" ) );
                return;
            }

            m_table.AddProcess();
            Console.WriteLine( "Reset Dispatcher profiling." );
        }
    }
}
