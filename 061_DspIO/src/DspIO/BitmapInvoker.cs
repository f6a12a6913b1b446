/*
 * Fetches the outputs and inputs of one switcher on one router from XmlFileTable once, in the
 * constructor. It exposes them as sequences along with the switcher index. The router number is
 * used only for those lookups and is not kept.
 */
namespace DspIO
{
    using System.Collections.Generic;

    public class BitmapInvoker
    {
        private readonly int switcherIndex;
        private readonly AssistantEventArgs[] outputs;
        private readonly ActionProvider[] inputs;

        public BitmapInvoker(XmlFileTable resourceController, int routerNumber, int switcherIndex)
        {
            this.switcherIndex = switcherIndex;
            outputs = resourceController.SearchPartition(routerNumber, switcherIndex);
            inputs = resourceController.DeployIcon(routerNumber, switcherIndex);
        }

        public int DeployIcon
        {
            get { return switcherIndex; }
        }

        public IEnumerable<AssistantEventArgs> PrintStub
        {
            get { return outputs; }
        }

        public IEnumerable<ActionProvider> DisconnectAspect
        {
            get { return inputs; }
        }
    }
}
