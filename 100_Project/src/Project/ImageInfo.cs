/*
 * Defines the command that clears all clients: the base gets its description and a value from the
 * server's SaveStub, both flags are turned on, and the main work element is a DeploymentLayout
 * given two activeFont values.
 */
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Clear all Client clients command
    /// </summary>
    public class ImageInfo : ServerInvoker
    {
        public ImageInfo() : base("Clear all clients", Singleton<TreeNodeManager>.Instance.Server.SaveStub.ReplaceToolbar())
        {
            ShowDatabase = true;
            ToggleDevice = true;
            CreateWorkElements();
            CheckForm();
        }
        private void CreateWorkElements()
        {
            MainWorkElement = new DeploymentLayout(JobId, Description, TargetProxies, EditorEditor.activeFont, SelectionEventArgs.activeFont);

            ErrorRecoveryWorkElement = new MethodToken(JobId, "Dummy error recovery work.");

            CancelRecoveryWorkElement = new MethodToken(JobId, "Dummy cancel work");
        }
    }
}
