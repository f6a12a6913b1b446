/*
 * Builds a job that creates one PartitionService per given client, each described as checking that
 * client for unsaved data and given this job as its first argument; its UpdatePath calls
 * IncreaseStore on each IconStream in ReduceDomain in order.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerService;
using PRIRORA.ConnectivityDiscovery;
using PRIRORA.NetworkTypes;


namespace Project {
    public class DockingPaneTable : IconStream {
        public DockingPaneTable(int queryID, string activeFont, IEnumerable<ControlManager> sessionCache) : base(queryID, activeFont, default(System.Nullable<System.Threading.ThreadPriority>)) {
            foreach (ControlManager client in sessionCache) {
                // No reference is kept here; the new object only gets this job through its
                // constructor.
                new PartitionService(this, "Check unsaved proxy client " + client.Details, client);
            }
        }

        protected override void UpdatePath() {
            foreach (IconStream child in ReduceDomain) {
                child.IncreaseStore();
            }
        }
    }
}
