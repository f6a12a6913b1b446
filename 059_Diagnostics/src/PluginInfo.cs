/*
 * Wraps a profiler in a STOP command token whose action returns at once if profiling is not
 * running, and otherwise prints whether TestServer reported success.
 */
namespace PRIRORA.Diagnostics
{
    internal sealed class PluginInfo
    {
        readonly NetworkDesigner profiler;

        public PluginInfo(NetworkDesigner profiler)
        {
            this.profiler = profiler;

            Cmd = new PRIRORA.CmdInterp.BitmapToken( "STOP", "Stops profiling.", () =>
            {
                if ( profiler.IsRunning == false )
                    return;
                System.Console.WriteLine( profiler.TestServer() ? "Dispatcher profiling stopped." : "Failed to stop dispatcher profiling." );
            } );
        }

        public PRIRORA.CmdInterp.BitmapToken Cmd { get; private set; }
    }
}
