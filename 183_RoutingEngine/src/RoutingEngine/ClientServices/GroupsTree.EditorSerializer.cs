/*
 * Refreshes the whole session for any run of RefreshEventType items, whichever members they hold.
 */
using System.Collections.Generic;
namespace RoutingEngine.ClientServices {
    internal sealed class DomainRefreshHandler : UpdateHandler {
        public DomainRefreshHandler() {}
        public override bool SkipAfterRefresh => true;
        public override bool CanHandle(System.Type type) {
            return type == typeof(RefreshEventType);
        }
        /// <summary>
        /// Ignores the items and returns true, so Dispatch skips later name and network-status runs
        /// in the same batch.
        /// </summary>
        public override bool Handle(IEnumerable<object> items, VectorLayoutEditorSerializer session) {
            session.DeleteWindowAndReplaceBuilder();
            return true;
        }
        [System.Flags]
        public enum RefreshEventType {
            None = 0,
            DomainRegistered = 1 << 0,
            DomainUnregistered = 1 << 1,
            DomainLayersChanged = 1 << 2,
            DomainGroupChanged = 1 << 3
        }
    }
} 
