/*
 * A command that checks clients for unsaved data; unlike the save and clear commands, UncheckAddin
 * and IncreasePane are off.
 */
#region Using directives

using PRIRORA.UtilsLib;

#endregion

namespace Project
{
    public class FunctionStack : ControlQueue {
        public FunctionStack() :
            base("Check clients for unsaved data", 
                Singleton<ClientResolver>.Instance.Server.DisableNode.FindDockingPane()) {
            UncheckAddin = false;
            IncreasePane = false;

            CreateWorkElements();

            // FreeNode comes last, after all three work elements exist.
            FreeNode();
        }

        #region Command methods

        private void CreateWorkElements() {
            // RegistryStack adds one ServerToken check per target proxy.
            MainWorkElement = new RegistryStack(JobId, Description, TargetProxies);
            ErrorRecoveryWorkElement = new DiskProvider(JobId, "Dummy error recovery work.");
            CancelRecoveryWorkElement = new DiskProvider(JobId, "Dummy cancel work");
        }

        #endregion
    }
}
