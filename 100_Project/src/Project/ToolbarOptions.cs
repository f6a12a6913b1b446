/*
 * A job described as copying one proxy client's in-memory data. Its FormResolver load work is
 * built once in the constructor. Each ToggleAssistant call runs that load and then ResolveOptions.
 */
namespace Project
{
    using System.Collections.Generic;

    internal class ToolbarOptions : PartitionManager
    {
        private readonly ImageQueue proxyClient;

        public ToolbarOptions(int jobId,
                                          string description,
                                          ImageQueue cSharpProxyClient,
                                          List<ImageQueue> targetProxies)
            : base(jobId, description, targetProxies)
        {
            this.proxyClient = cSharpProxyClient;
            // The description joins the client's Details through string concatenation; a null
            // client throws here.
            this.DataLoadWork = new FormResolver(this, "Copy proxy client " + proxyClient.Details, proxyClient, PRIRORA.NetworkTypes.DirectData.SaveRequestDataMode.FromMemory);
        }

        protected override void ToggleAssistant()
        {
            this.DataLoadWork.UpdateMethod();

            this.ResolveOptions();
        }
    }
}
