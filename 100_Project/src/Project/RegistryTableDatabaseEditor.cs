using System.Collections.Generic;
using System.Threading;

using PRIRORA.NetworkTypes;

using PRIRORA.NetworkUtils;

using PRIRORA.ProjectLib;

using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// The class implements the 'File Load' command to fully restore the state of a project.
    /// </summary>
    class RegistryTableDatabaseEditor : ActivatorOptionsDatabaseEditor
    {
        private readonly CommandCollectionDatabaseEditor copyToBackgroundWork;

        public RegistryTableDatabaseEditor(int outputID, string fsPath, List<ProxyClient> proxyClients, ThreadPriority? threadPriority)
            : base(outputID, fsPath, proxyClients, threadPriority)
        {
            /*
             * Backup is always created in the background directory
             */
            copyToBackgroundWork = new CommandCollectionDatabaseEditor(this, "Copy to background directory", SystemFilePaths.ProjectTempDir);
        }

        /*
         * Overriden members
         */
        protected override void DoTheWork()
        {
            // The project notes are passed in before the base load runs.
            SplitToolbox(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            
            base.DoTheWork();

            // The backup is taken only after the base load has finished without throwing.
            copyToBackgroundWork.Run();
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.CloneQueue();
        }
    }
}
