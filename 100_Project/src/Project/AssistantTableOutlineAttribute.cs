/*
 * Wraps the base DriveDesignerOutlineAttribute work in extra steps: it passes the server's project
 * notes to TestFunction, runs the base work, copies the project temp directory to the background
 * and then calls ReduceOptions on the clients' restore info.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class AssistantTableOutlineAttribute : DriveDesignerOutlineAttribute
    {
        private readonly AssistantSiteOutlineAttribute copyToBackgroundWork;

        public AssistantTableOutlineAttribute(int id, string description, List<ProxyClient> proxyClients, ThreadPriority? priority) 
            : base(id, description, proxyClients, priority)
        {
            // Built once at construction with the project temp directory; each DoTheWork call runs
            // this same element.
            copyToBackgroundWork = new AssistantSiteOutlineAttribute( this, "Copy to background directory", PRIRORA.TempestUtils.SystemFilePaths.ProjectTempDir );
        }

        protected override void DoTheWork()
        {
            TestFunction(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            
            base.DoTheWork();

            copyToBackgroundWork.Run();

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.ReduceOptions();
        }
    }
}
