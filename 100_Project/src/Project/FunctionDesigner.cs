using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace Project
{
    /// <summary>
    /// Implements a Copy operation
    /// </summary>
    public class FunctionDesigner : ServerInvoker
    {
        private readonly ControlManager localClient;
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionDesigner"/> class.
        /// </summary>
        /// <param name="localClient">The local client.</param>
        /// <param name="targetProxies">The target proxies.</param>
        public FunctionDesigner(ControlManager localClient, List<ControlManager> targetProxies)
            : base("Copy data from " + localClient.Details.TagName, targetProxies)
        {
            this.localClient = localClient;
            ShowDatabase = true;
            ToggleDevice = true;
            // All three work elements must be assigned before CheckForm runs, because CheckForm
            // subscribes to each of them and a null element would throw there.
            DeployBuilder();
            CheckForm();
        }

        private void DeployBuilder()
		{
	        MainWorkElement = new TemplateConverter(JobId, Description , localClient, TargetProxies);
	        // The error recovery element targets the same proxies as the copy, so a failed copy is
	        // cleared on every target client.
	        ErrorRecoveryWorkElement = new DeploymentLayout(JobId, "Clear after copy error", TargetProxies, EditorEditor.activeFont, SelectionEventArgs.activeFont);
	        // A cancel element is always set, which makes QuoteDeployment return the main
	        // element's command tree rather than the empty one.
	        CancelRecoveryWorkElement = new MethodToken(JobId, "Dummy cancel work");
        }
    }
}
