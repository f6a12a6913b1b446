/*
 * Assembles the "DISPatcher" command menu from one command object per feature. Each is built over
 * the same profiler, except the auto-reset command, which takes the profiler's CopySolution. The
 * menu and the profiler's ProcessOptions are then passed to a new ActivatorQueue, and the menu
 * goes to the ResourceEditor singleton's PrintNode.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;


namespace PRIRORA.Diagnostics
{
    public static class DeploymentProvider
    {
        public static void RebuildDeployment( NetworkDesigner profiler )
        {
            var root = new ToolboxOptions(
                    "DISPatcher",
                    "Dispatcher profiling commands" )
                .ProcessMenuItem( new VectorHelper( profiler ).Cmd )
                .ProcessMenuItem( new OptionsEditor( profiler ).Cmd )
                .ProcessMenuItem( new PluginInfo( profiler ).Cmd )
                .ProcessMenuItem( new AssistantHelper( profiler ).Cmd )
                .ProcessMenuItem( new ViewStream( profiler ).OrderSymbol )
                .ProcessMenuItem( new ProcessSettings( profiler ).Cmd )
                .ProcessMenuItem( new ToolbarDesigner( profiler ).Cmd )
                .ProcessMenuItem( new ConditionLayout( profiler ).Cmd )
                .ProcessMenuItem( new SymbolList( profiler.CopySolution ).Cmd )
                ;

            new ActivatorQueue( root, profiler.ProcessOptions, 0 );

            Singleton<ResourceEditor>.Instance.PrintNode( root );
        }
    }
}
