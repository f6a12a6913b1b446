/*
 * Runs a grouped step: checks the current project notes, does the inherited group work, copies the
 * project temp directory to the background area, then shows the restore info assembly.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
namespace Project
{
    internal class ComponentInvokerGroupAttribute : AssistantProviderGroupAttribute
    {
        private readonly PaneTokenGroupAttribute copyToBackgroundWork;
        public ComponentInvokerGroupAttribute(int workId, string description, 
            List<ProxyClient> proxyClients, ThreadPriority? priority)
            : base(workId, description, proxyClients, priority)
        {
            copyToBackgroundWork = new PaneTokenGroupAttribute(this, "Copy to background directory", SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            TestPackage(Singleton<Project>.Instance.Server.State.ProjectNotes);
            base.DoTheWork();
            // The copy runs only after the base work returns, so it takes the temp directory as
            // that work left it.
            copyToBackgroundWork.Run();
            Singleton<Project>.Instance.Server.Clients.RestoreInfo.ShowAssembly();
        }
    }
}
