/*
 * Defines the Save to background server command whose progress and completion DockingPaneService
 * handles. It targets the clients from SaveStub.SortVector() and passes an optional thread
 * priority to its ActivatorLoader main element, with placeholder elements for error and cancel
 * recovery.
 */
using System;

using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    public class ToolbarCollection : ServerInvoker
    {
        public ToolbarCollection(Nullable<System.Threading.ThreadPriority> queryID = null)
            : base("Save to background",
            PRIRORA.UtilsLib.Singleton<TreeNodeManager>.Instance.Server.SaveStub.SortVector(), queryID)
        {
            ShowDatabase = false;

            ToggleDevice = true; 
            DeployBuilder();
            
            CheckForm();
        }

        private void DeployBuilder()
        {
            this.MainWorkElement =
                new ActivatorLoader(JobId, this.Description, TargetProxies, this.Priority);
            this.ErrorRecoveryWorkElement =
                new MethodToken(JobId, "Dummy error recovery work.");
            this.CancelRecoveryWorkElement =
                new MethodToken(JobId, "Dummy cancel work");
        }
    }
}
