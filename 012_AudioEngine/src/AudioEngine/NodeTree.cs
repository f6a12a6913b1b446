/*
 * Listens for deployment messages of one type on DspConnections and sets the FindDeployment flag
 * of the matching processes in a ProcessStore.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;


namespace AudioEngine
{
    /// <summary>
    /// Applies deployment messages to the processes held in a process store.
    /// </summary>
    internal class NodeTree<T>
        where T : ProcessBlock
        , DiskContext
    {

        private readonly DspConnections dspConnections;
        private readonly ProcessStore<T> processStore;


        public NodeTree(ProcessStore<T> processStore, int messageType, DspConnections dspConnections)
        {

            this.processStore = processStore;
            this.dspConnections = dspConnections;
            // The handler is registered here, so it may run as soon as the constructor returns.
            this.dspConnections.EnableDeployment(messageType, this.OnDeploymentMessage);
        }




        private void OnDeploymentMessage(PageCollection msg)
        {
                            // Messages from any connection other than the active one are ignored
                            // entirely.
                            if (dspConnections.MessageSourceIsActiveConnection(msg.EnableDeployment))
            {
                uint deploymentCount = msg.ReplaceDeployment();
                for (int i = 0; i < deploymentCount; i++)
                {
                    // Both fields are read before the range check, so a skipped entry still
                    // consumes its data and later entries stay aligned.
                    int hostProcessID = (int)msg.ReplaceDeployment();
                    bool deploymentActive = msg.DeploySelection();
                    if (hostProcessID < processStore.InsertXmlFile())
                    {
                        T proc = processStore.EnableQueue(hostProcessID);
                        // An index that yields no process is skipped.
                        if (proc != null)
                        {
                            proc.FindDeployment = deploymentActive;
                        }
                    }
                }
            }

        }






    }
}
