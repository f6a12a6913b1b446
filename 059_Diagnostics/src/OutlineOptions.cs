/*
 * Provides a console command that stops profiling and reports whether stopping worked, going by
 * the result of the profiler's stop call.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class OutlineOptions
    {
        public  OutlineOptions( ProcessEditor profiler )
        {
            this.profiler = profiler;

            ToolbarOptions   command = new ToolbarOptions( "STOP", "Stops profiling.", Stop );
            Cmd    = command;
        }

        public ToolbarOptions   Cmd { get; private set; }

        #region Methods
        private void    Stop()
        {
            // When profiling is not running, the command returns without printing anything.
            if( !profiler.IsRunning )
                return;

            Console.WriteLine( profiler.UnregisterOutline() ? "Dispatcher profiling stopped." : "Failed to stop dispatcher profiling." );
        }

        #endregion
        #region Data
        private readonly ProcessEditor     profiler;

        #endregion
    }
}
