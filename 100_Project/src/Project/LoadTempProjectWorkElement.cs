/*
 * Reloads the project held in the temporary project directory. In order, it loads the project
 * notes from server state, runs the base show-file load, copies the temp directory into the
 * background store and marks the clients' restore info complete.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    class LoadTempProjectWorkElement : LoadShowfileWorkElement
    {
        private readonly CopyToBackgroundWorkElement m_copyToBackground;

        public LoadTempProjectWorkElement(int indent, string topicName, List<ProxyClient> showClients, ThreadPriority? priority) : base(indent, topicName, showClients, priority)
        {
            m_copyToBackground = new CopyToBackgroundWorkElement(this, "Copy to background directory", SystemFilePaths.ProjectTempDir);
        }
        protected override void DoTheWork()
        {
            LoadProject(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            base.DoTheWork();
            m_copyToBackground.Run();
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.Complete();
        }
    }
}
