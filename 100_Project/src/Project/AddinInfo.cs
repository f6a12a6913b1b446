/*
 * Defines the command that checks clients for unsaved data: the base gets its description and a
 * value from the server's SaveStub, and both flags are turned off.
 */
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Command to Check Clients for unsaved data
    /// </summary>
    public class AddinInfo : ServerInvoker
    {
        public AddinInfo() : base("Check clients for unsaved data", Singleton<TreeNodeManager>.Instance.Server.SaveStub.SortVector())
        {
            ShowDatabase = false;
            ToggleDevice = false;
            // Runs before CheckForm, so all three work elements are already assigned when
            // CheckForm is called.
            CreateWorkElements();
            CheckForm();
        }
        private void CreateWorkElements()
        {
            MainWorkElement = new DockingPaneTable(JobId, Description, TargetProxies);

            ErrorRecoveryWorkElement = new MethodToken(JobId, "Dummy error recovery work.");

            CancelRecoveryWorkElement = new MethodToken(JobId, "Dummy cancel work");
        }
    }
}
