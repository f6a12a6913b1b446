/*
 * Runs a save pass for the clients given to the base class. It first queues project metadata built
 * from the server state's save path and deployment notes taken from the server state's notes
 * value. It then runs the inherited per-client and project save steps, and finally runs a child
 * step that copies to the background directory.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Saves all client data for the current list of clients.
    /// </summary>
    internal class ActivatorLoader : NodeFactory
    {
        private readonly ReferenceSettings fontCache;

        public ActivatorLoader(
            int apiOrigin,
            string plugins,
            List<ControlManager> setStatus,
            ThreadPriority? poolName)
            : base(apiOrigin, plugins, setStatus, poolName)
        {
            fontCache = new ReferenceSettings(this, "Copy to background dir",
                                            Utils.BitmapEventArgsAspectToken.UncheckEmulator);
        }


        /// <summary>
        /// Processes the data
        /// </summary>
        protected override void UpdatePath()
        {
            ProcessAction(Singleton<TreeNodeManager>.Instance.Server.State.SaveStub);
            GenerateAssistant(Singleton<TreeNodeManager>.Instance.Server.State.SortVector);
            // Must follow ProcessAction and GenerateAssistant, because the inherited run executes
            // the shared project step that consumes the metadata and notes they queued.
            base.UpdatePath();
            fontCache.IncreaseStore();
        }
    }
}
