/*
 * Saves the project: it passes the server's project notes to ViewDeployment, then runs the
 * inherited save work. After that it copies the project temp directory into the background and
 * unregisters the restore-info XML file.
 */
namespace Project
{
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Envelopes;
    using System.Collections.Generic;
    using System.Threading;

    internal class AssistantServiceSymbolSite : IconAttributeSymbolSite
    {
        public AssistantServiceSymbolSite(int id, string description, List<ProxyClient> proxyClients, ThreadPriority? priority) : base(id, description, proxyClients, priority)
        {
            // The copy element is built once, with this element as its parent, and is reused on
            // every run.
            copyToBackgroundWork = new AddinTableSymbolSite(this, "Copy to background directory", PRIRORA.TempestUtils.SystemFilePaths.ProjectTempDir);
		}

        /// <summary>
        /// Save the project information to file.
        /// </summary>
        protected override void DoTheWork()
        {
            ViewDeployment(Singleton<Project>.Instance.Server.State.ProjectNotes);

            // The background copy and the unregistration come after the base work. If the base
            // work throws, neither of them happens.
            base.DoTheWork();

		    // Background
            copyToBackgroundWork.Run();
            // Deregister project info XML file
            Singleton<Project>.Instance.Server.Clients.RestoreInfo.UnregisterXmlFile();
        }

        private readonly AddinTableSymbolSite copyToBackgroundWork;
    }
}
