namespace Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.LoadClients
{
    using System.ServiceModel;
    using System.Threading;

    using Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.File;
    using Prirora.TreesPath.TreesPath.Project.Common;
    using Prirora.TreesPath.TreesPath.Project.ProjectLib;
    using Prirora.TreesPath.TreesPath.Project.Server.Network.Types;
    using Prirora.TreesPath.TreesPath.Project.Server.ProcessLauncher.Task.Core;
    using Prirora.TreesPath.TreesPath.Project.Utils.UtilsLib;

    /// <summary>
    /// A template work service that loads a client from a list of clients.
    /// </summary>
    public class VectorLayoutRegistryTree : ResourceServiceRegistryTree
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorLayoutRegistryTree"/> class.
        /// A work service that loads the client into the server,
        /// copies the client to the background directory and saves
        /// the client metadata to a file.
        /// </summary>
        /// <param name="urlList">
        /// The optional thread priority of this work service.
        /// </param>
        public VectorLayoutRegistryTree(
            ThreadPriority? urlList = null)
            : base("Save to background", Singleton<NodeRegistryTree>.Instance.Server.Clients.HideMethod(), urlList)
        {
            // These two flags are set before the work elements are built.
            this.ProcessNetwork = false;
            this.QuoteDisk = true;
            // SearchConfig uses TargetProxies and Priority as set by the base constructor.
            this.SearchConfig();
            this.AttachConfig();
        }

        #endregion

        #region Methods

        private void SearchConfig()
        {
            this.MainWorkElement = new SolutionSettingsRegistryTree(this.JobId, this.Description, this.TargetProxies, this.Priority);

            // A failed save runs no recovery; only the placeholder element is attached.
            this.ErrorRecoveryWorkElement = new FormContextRegistryTree(this.JobId, "Dummy error recovery work.");

            this.CancelRecoveryWorkElement = new FormContextRegistryTree(this.JobId, "Dummy cancel work");
        }
        #endregion
    }
}
