/*
 * Builds the work elements of a restore job: the main element restores the first target client's
 * previous showfile, with a clear on error and a placeholder on cancel.
 */
using System.Linq;
using Project;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Project
{
    public class IconOptions : ServerInvoker
    {
        private void DeployBuilder()
        {
            // With no target proxies this is null, and the LoadClientFromLatestWorkElement
            // constructor then throws when it reads Details.
            ControlManager firstProxyClient = TargetProxies.FirstOrDefault();
            this.MainWorkElement =
                new LoadClientFromLatestWorkElement(JobId, this.Description, firstProxyClient);
            this.ErrorRecoveryWorkElement =
                new DeploymentLayout(JobId, "Clear after restore error", TargetProxies, EditorEditor.activeFont, SelectionEventArgs.activeFont);
            this.CancelRecoveryWorkElement =
                new MethodToken(JobId, "Dummy cancel work");
        }
    }
}
