/*
 * Registers the dispatcher profiling command group with the shared command stream.
 * UnregisterMemory builds one DatabaseDictionary named "DISPatcher" and adds each command object's
 * command through chained ResolvePackage calls. It then constructs a VectorType with the group and
 * the profiler's dispatcher, and finally hands the group to the CommandStream singleton.
 */
using PRIRORA.CmdInterp;

using PRIRORA.Diagnostics;

using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class ImageSet
    {
        public static void UnregisterMemory(GroupList profiler)
        {
            // Every command object gets the same profiler. ActionResolver and OptionsDictionary
            // both reach profiler.OperationsTracker, so records and monitors changed through one
            // command are seen by the other.
            var models = new DatabaseDictionary("DISPatcher", "Dispatcher profiling commands")
                .ResolvePackage(new DialogList(profiler).Cmd)
                .ResolvePackage(new DirectoryStream(profiler).Cmd)
                .ResolvePackage(new DeploymentEventArgs(profiler).Cmd)
                .ResolvePackage(new ComponentToken(profiler).Cmd)
                .ResolvePackage(new ActionResolver(profiler).PublishDialog)
                .ResolvePackage(new DriveTree(profiler).Cmd)
                .ResolvePackage(new ViewLoader(profiler).Cmd)
                .ResolvePackage(new OptionsDictionary(profiler).Cmd)
                .ResolvePackage(new ServerType(profiler.AutoResetter).Cmd)
                ;

            new VectorType(models, profiler.Dispatcher, 0);


            Singleton<CommandStream>.Instance
                .RebuildDialog(models);
        }
    }
}
