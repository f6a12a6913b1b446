/*
 * Saves all clients through the shared base sequence with the project notes included. It then runs
 * a child element built with the project temp directory and has the restore info search the
 * project. The notes must be added before base.DoTheWork, because the base runs its file-system
 * save inside that call.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class SaveAllClientsBackgroundWorkElement : SaveAllClientsWorkElementBase
    {
        private readonly ActivityAttributeConditionSet copyToBackgroundElement;

        public SaveAllClientsBackgroundWorkElement(int id,
            string description,
            List<ProxyClient> clients,
            ThreadPriority? priority)
            : base(id,
                description,
                clients,
                priority)
        {
            copyToBackgroundElement = new ActivityAttributeConditionSet(this,
                "Copy to background directory",
                SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            AddProjectNotes(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            base.DoTheWork();
            // Runs only after the base has written the client data, notes and metadata to the temp
            // directory.
            copyToBackgroundElement.Run();

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.SearchProject();
        }
    }
}
