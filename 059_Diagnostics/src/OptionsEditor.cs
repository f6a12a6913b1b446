/*
 * Wraps a profiler in a START command token whose action returns at once if profiling is already
 * running, and otherwise prints whether UncheckActivity reported success.
 */
namespace PRIRORA.Diagnostics
{
    internal sealed class OptionsEditor
    {
        readonly NetworkDesigner profiler;

        public OptionsEditor(NetworkDesigner profiler)
        {
            this.profiler = profiler;

            Cmd = new PRIRORA.CmdInterp.BitmapToken( "START", "Starts profiling.", () =>
            {
                if ( profiler.IsRunning )
                    return;
                System.Console.WriteLine( profiler.UncheckActivity() ? "Dispatcher profiling started." : "Failed to start dispatcher profiling." );
            } );
        }

        public PRIRORA.CmdInterp.BitmapToken Cmd { get; private set; }
    }
}
