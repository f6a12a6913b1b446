/*
 * Sets up a single-client restore: a main element loading that client from its latest backup, plus
 * error-recovery and cancel elements all sharing this job's ID.
 */
namespace Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.LoadClients
{
    using System;
    using System.Linq;

    using Prirora.TreesPath.TreesPath.Project.ProjectLib;
    using Prirora.TreesPath.TreesPath.Project.Server.Network.Types;
    using Prirora.TreesPath.TreesPath.Project.Utils.UtilsLib;

    /// <summary>
    /// A template work service that loads a client from the latest archival.
    /// </summary>
    public class MenuItemFactoryRegistryTree : ResourceServiceRegistryTree
    {
        #region Methods

        private void SearchConfig()
        {
            // Zero proxies fail here too, so FirstOrDefault below always finds one.
            if (this.TargetProxies.Count != 1)
            {
                throw new InvalidOperationException("Can only restore one client!");
            }

            var proxy = this.TargetProxies.FirstOrDefault();
            // The restore element wraps this one proxy in a single-item list for its loading base.
            this.MainWorkElement = new NetworkAttributeRegistryTree(this.JobId, this.Description, proxy);
            // Error recovery receives the whole target list, which here is that same single proxy.
            this.ErrorRecoveryWorkElement = new ImageQueueRegistryTree(this.JobId, "Clear after restore error", this.TargetProxies);
            this.CancelRecoveryWorkElement = new FormContextRegistryTree(this.JobId, "Dummy cancel work");
        }
        #endregion
    }
}
