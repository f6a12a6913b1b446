/*
 * Combines three pane-site contracts with three operations, each reporting success as a bool.
 */
using PRIRORA.RoutingEngine;

namespace DspIO
{
    public interface AssistantTree : MemoryPaneSite, ActionPaneSite<int>, ResourceAttributePaneSite
    {
        bool ConnectProject(int childHandler, int sessionPosition = default(int));
        bool CopyServer(int childHandler = default(int));
        /// <summary>
        /// Yields the handler through out; sessionPosition defaults to zero.
        /// </summary>
        bool AddTemplate(out int childHandler, int sessionPosition = default(int));
    }
}
