using System.Collections.Generic;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
	#region Write client data

    /// <summary>
    /// Concrete WorkElement that generates client file writes
    /// </summary>
    class DeploymentInfoActivityService : ConfigTypeActivityService
    {
        private readonly GroupLoaderActivityService copyToBackgroundWork;

		/// <summary>
		/// Constructor that sets up the copy of the saved show to the background directory
		/// </summary>
        public DeploymentInfoActivityService(int id, string itemName, List<ProxyClient> proxyClients, ThreadPriority? priority)
			: base(id, itemName, proxyClients, priority)
        {
			// The copy source is the project temp dir, not the save destination.
			copyToBackgroundWork = new GroupLoaderActivityService(this, "Copy to background directory", SystemFilePaths.ProjectTempDir);
		}

        /// <summary>
        /// Main Task
        /// </summary>
		protected override void DoTheWork()
        {
            // Use current notes
			DeployLine(Singleton<global::PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);

            // Notes are set before the base class writes the client files.
            base.DoTheWork();

			// Done after saving so that the show is copied only if no errors.
			copyToBackgroundWork.Run();
			// Runs only if the save and copy did not throw.
			Singleton<global::PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.EnableTeltanex();

		}
	}
	#endregion
}
