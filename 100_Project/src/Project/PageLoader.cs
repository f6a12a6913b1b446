/*
 * Builds a job's work elements: a NodeType restore for the first target proxy, a clear of all
 * targets on error, and a dummy-labelled DiskProvider on cancel.
 */
namespace Project
{
    using System.Linq;

    public class PageLoader : ControlQueue
    {
        private void CreateWorkElements()
        {
            var cSharpProxyClient = this.TargetProxies.FirstOrDefault();

            this.MainWorkElement = new NodeType(this.JobId, this.Description, cSharpProxyClient);

            this.ErrorRecoveryWorkElement = new CommandFactory(this.JobId, "Clear after restore error", this.TargetProxies, TreeNodeEditor.sessionPosition, EmulatorType.sessionPosition);

            this.CancelRecoveryWorkElement = new DiskProvider(this.JobId, "Dummy cancel work");
        }
    }
}
