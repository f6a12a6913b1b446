/*
 * Builds the "DISPatcher" root command by chaining each profiling sub-command onto it, all built
 * from the same profiler; the auto-reset command gets only the profiler's AutoResetter. The root
 * is then passed with the profiler's dispatcher to a new EditorTable and finally registered with
 * the PageLoader singleton.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class MenuSite
    {
        public static void ReplaceCondition(AssemblyQueue profiler)
        {
            var rootCmd = new ConnectionStream("DISPatcher", "Dispatcher profiling commands")
                .BatchBuildNetwork(new PageSite(profiler).Cmd)
                .BatchBuildNetwork(new GroupLoader(profiler).Cmd)
                .BatchBuildNetwork(new PaneSerializer(profiler).Cmd)
                .BatchBuildNetwork(new XmlFileCollection(profiler).Cmd)
                .BatchBuildNetwork(new AspectFactory(profiler).ViewAction)
                .BatchBuildNetwork(new BuilderType(profiler).Cmd)
                .BatchBuildNetwork(new PathAttribute(profiler).Cmd)
                .BatchBuildNetwork(new ServerHelper(profiler).Cmd)
                .BatchBuildNetwork(new RegistryDictionary(profiler.AutoResetter).Cmd);

            new EditorTable(rootCmd, profiler.Dispatcher, 0);

            Singleton<PageLoader>.Instance.SplitQueue(rootCmd);
        }
    }

}
