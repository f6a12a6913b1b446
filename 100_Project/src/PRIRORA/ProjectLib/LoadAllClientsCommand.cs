/*
 * Defines a server command that loads the serializable clients from a zip archive. The command is
 * named after the archive's file name, and if the load fails it runs a clear of the same clients.
 */
using System.IO;

using PRIRORA.UtilsLib;

// Loads the configuration from a current zip file setup...

namespace PRIRORA.ProjectLib
{
    public class LoadAllClientsCommand : ServerCommand
    {
        private readonly string archivePath;
        public LoadAllClientsCommand(string archivePath) : base(
            "Load from file: '" + Path.GetFileName(archivePath) + "'", Singleton<Project>.Instance.Server.Clients.GetClientsForSerialization())
        {
            // The path is kept both as CommandFilePath on the base and in the field that is handed
            // to the load work element.
            CommandFilePath = this.archivePath = archivePath;
            NeedsModalDialog = true;
            NeedsStatusBarIndicator = true;
        }
        protected override void CreateMainWorkElement()
        {
            MainWorkElement = new RoutineLoadFromZipWorkElement(JobId, Description, TargetProxies) { PathToZip = archivePath };
        }
        protected override void CreateErrorRecoveryWorkElement()
        {
            // the clear will also stop any clients that got loaded...
            ErrorRecoveryWorkElement = new ClearForLoadWorkElement(JobId, "Clear all after load error", TargetProxies);
        }
    }
}
