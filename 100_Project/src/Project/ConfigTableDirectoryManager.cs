using System.Collections.Generic;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace Project
{
    /* WorkElement that saves a project
     *
     * Steps to follow when saving a show-file:
     *    - publish the project notes
     *    - save the project
     *    - copy the saved data to the background directory
     */
    // ReSharper disable once InconsistentNaming
    internal class ConfigTableDirectoryManager : StreamContextDirectoryManager
    {
        public ConfigTableDirectoryManager(int id, string description, List<ProxyClient> proxyClients, ThreadPriority? priority)
            : base(id, description, proxyClients, priority)
        {
            this.copyToBackgroundWork = new PackageResolverDirectoryManager(this, "Copy to background directory", SystemFilePaths.ProjectTempDir);
        }

        /// <summary>
        /// The notes are published before the base save, and the copy to the background directory
        /// runs only after the save has finished writing the temp directory. The partition is
        /// published last, after the copy.
        /// </summary>
        protected override void DoTheWork()
        {
            PublishBookmark(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);

            base.DoTheWork();

            copyToBackgroundWork.Run();

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.PublishPartition();
        }

        private readonly PackageResolverDirectoryManager copyToBackgroundWork;
    }
}
