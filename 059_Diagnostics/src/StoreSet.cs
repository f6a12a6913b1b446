using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    // Following is modeled on CallbackLogDirManager, but for boring delegates instead.
    public static class StoreSet
    {
        ///// Methods.

        /// <summary>Register CL-callable div-related cmds.</summary>
        public static void LoadCommand(ToolboxToken profiler)
        {
            // Every command is created here and attached under the "DISPatcher" root.
            var rootOrg
                = new TreeNodeInfo("DISPatcher", "Dispatcher profiling commands")
                        .OrderAspect(new PackageStream(profiler).Cmd)
                        .OrderAspect(new ConditionManager(profiler).Cmd)
                        .OrderAspect(new SelectionFactory(profiler).Cmd)
                        .OrderAspect(new OutlineResolver(profiler).Cmd)
                        .OrderAspect(new ServerType(profiler).UpdateDirectory)
                        .OrderAspect(new ConfigService(profiler).Cmd)
                        .OrderAspect(new AspectSite(profiler).Cmd)
                        .OrderAspect(new QueueCollection(profiler).Cmd)
                        .OrderAspect(new MemoryScope(profiler.DeployProject).Cmd)
                    ;

            // Built only for the commands it attaches to rootOrg and for its timers, which start
            // in the constructor.
            new TreeNodeCollection(rootOrg, profiler.RegisterEmulator);
            Singleton<DeploymentCollection>.Instance.ReplaceToolbox(rootOrg);  // Bind rootOrg to root, merging new ones with any existing trees in root.
        }
    }
}
