using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Provides mapping between command-line commands and profiler methods.
    /// </summary>
    public static class TemplateList
    {
        /// <summary>
        /// Registers the "DISPatcher" command group and its commands with the command interpreter.
        /// </summary>
        public static void HideFunction(SymbolConverter profiler)
        {
            // Each ConnectFunction returns the group, so the chain adds every command in this
            // order.
            Singleton<DeploymentFactory>.Instance.DeleteStream(
                // Top-level command group
                new LineAttribute("DISPatcher", "Dispatcher profiling commands").
                    // Indicates whether profiling is running, whether it has been reset since it last ran, and displays timestamps for starts, stops and resets, and duration (or elapsed time so far)
                    ConnectFunction(
                        new DialogEventArgs(profiler).Cmd).
                    // [Re]starts profiling
                    ConnectFunction(
                        new ActivityOptions(profiler).Cmd).
                    // Stops profiling
                    ConnectFunction(
                        new FileContext(profiler).Cmd).
                    // Resets (clears) profiling data but does not stop profiling
                    ConnectFunction(
                        new WindowDictionary(profiler).Cmd).
                    // Identifies laggy methods in captured/recorded profiling data
                    ConnectFunction(
                        new FormResolver(profiler).JoinNode).
                    // Prints unique methods that have been called by dispatcher operations
                    ConnectFunction(
                        new SymbolService(profiler).Cmd).
                    // Prints call count statistics for the first method whose name contains the provided string
                    ConnectFunction(new ServerList(profiler).Cmd)
                    // Registers/unregisters monitoring calls to specified methods (helps identify user-code)
                    .ConnectFunction(
                        new ViewType(profiler).Cmd).
                    // Configures automatic dispatcher profiling resetting
                    ConnectFunction(
                        new GroupService(profiler.SplitTreeNode).
                            Cmd));
        }
    }
}
