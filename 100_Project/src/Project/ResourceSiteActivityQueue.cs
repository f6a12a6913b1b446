/*
 * Saves the current show to disk. Notes are added, and the base class writes client data and
 * metadata into the project temp directory. A further element then copies that directory to a
 * background directory.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.TempestUtils;
using PRIRORA.ProjectLib;
using PRIRORA.UnitPluginLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// This Work Element saves the currently managed Show to the appropriate locations on disk.
    /// </summary>
    internal class ResourceSiteActivityQueue : PartitionAttributeActivityQueue
    {
        private readonly FormResolverActivityQueue _zipToBackgroundDirWorkElement;

        /// <summary>
        /// Create a <see cref="ResourceSiteActivityQueue"/>.
        /// </summary>
        public ResourceSiteActivityQueue(int id, string comment, List<ProxyClient> clients, ThreadPriority? zipThreadPriority)
            : base(id, comment, clients, zipThreadPriority)
        {
            // The thread priority given to the constructor goes only to the base class and its
            // writer, not to this copy step.
            _zipToBackgroundDirWorkElement = new FormResolverActivityQueue(this,
                                                                "Copy to background directory",
                                                                SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            // Notes must be added before base.DoTheWork, because that call runs the writer.
            AddNotes(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            base.DoTheWork();
            // The copy runs only after the temp directory has been written.
            _zipToBackgroundDirWorkElement.Run();
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.AllocateImage();
        }
    }
}
