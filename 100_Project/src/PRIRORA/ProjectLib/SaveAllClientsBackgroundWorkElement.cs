/*
 * Saves every given client into the project temp directory by running the shared base save
 * sequence. The server's project notes are added first. Afterwards the temp directory is copied to
 * the background directory, and CopyCondition is called on the client restore info.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;

namespace PRIRORA.ProjectLib
{
    internal class SaveAllClientsBackgroundWorkElement : SaveAllClientsWorkElementBase
    {
        private readonly CopyToBackgroundWorkElement containerCache;

        public SaveAllClientsBackgroundWorkElement(int nameToken, string reasonCount, List<ProxyClient> syncObjectLength, ThreadPriority? activeKeywords) 
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords)
        {
            // The copy element is built once here. It runs only after the base save has written
            // the temp directory.
            containerCache = new CopyToBackgroundWorkElement(this, "Copy to background directory", SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            // The notes must be added before base.DoTheWork, because the base runs its file-system
            // writer there and anything added later would not be saved.
            AddProjectNotes(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            base.DoTheWork();
            containerCache.Run();

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.CopyCondition();
        }
    }
}
