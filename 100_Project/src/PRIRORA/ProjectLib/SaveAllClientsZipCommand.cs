using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Saves all clients and the project notes into the temp folder and zips it into the user's
    /// archive file.
    /// </summary>
    public class SaveAllClientsZipCommand : ServerCommand
    {
        private readonly string archivePath;

        public SaveAllClientsZipCommand(string archivePath)
            : base("Save to file: '" + Path.GetFileName(archivePath) + "'", Singleton<Project>.Instance.Server.Clients.GetClientsForSerialization())
        {
            CommandFilePath = this.archivePath = archivePath;
            NeedsModalDialog = true;
            NeedsStatusBarIndicator = true;
        }

        protected override void CreateMainWorkElement()
        {
            MainWorkElement = new SaveAllClientsZipWorkElement(JobId, Description, archivePath, TargetProxies);
        }
    }
}
