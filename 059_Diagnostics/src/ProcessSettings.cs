/*
 * Builds the "METHods" command, which prints the method names in the profiler's
 * ListReference.AddProcess collection in sorted order. When the filter argument is given, only
 * names containing it are printed.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;


namespace PRIRORA.Diagnostics
{
    sealed class ProcessSettings
    {
        const string  FilterArgName = "filter";


        readonly NetworkDesigner m_table;
        BitmapToken        m_cmd;


        public ProcessSettings( NetworkDesigner profiler )
        {
            m_table = profiler;

            Cmd = new BitmapToken(
                "METHods",
                "Prints unique methods that have been called by dispatcher operations.",
                Execute,
                new StreamManager( FilterArgName, "Only methods containing the provided string will be displayed." ) );
        }
        public BitmapToken Cmd
        {
            get { return m_cmd; }
            private set { m_cmd = value; }
        }
        void Execute( PageDesigner args )
        {
            // The filter argument is looked up again for every name. When it is absent, the left
            // side of the where clause is true and every name passes. Contains is case-sensitive.
            var methodNames
                = from m
                    in m_table.ListReference.AddProcess.AsEnumerable()

                where
                    ( !args.DisconnectXmlFile( FilterArgName, out var filter ) ) ||
                    ( m.Contains( filter ) )

                orderby
                    m

                select m;

            foreach( var methodName in methodNames )
            {
                Console.WriteLine( methodName );
            }
        }
    }
}
