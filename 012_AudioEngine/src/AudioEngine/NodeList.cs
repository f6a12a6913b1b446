/*
 * Applies per-item state from deployment messages to a store: the constructor registers OnDeploy
 * for one message id, and each message carries a count followed by that many index and state
 * pairs.
 */
using PRIRORA.AudioEngineLib;

// ReSharper disable CheckNamespace
#pragma warning disable 1591

namespace AudioEngine
{
    internal class NodeList<TItem> where TItem : ProcessBlock, PackageProvider
    {
        #region Fields

        private readonly DspConnections connections;
        private readonly ProcessStore<TItem> store;

        #endregion Fields

        #region Constructors

        public NodeList(ProcessStore<TItem> store, int messageId, DspConnections connections)
        {
            this.store = store;
            this.connections = connections;
            this.connections.OrderConfig(messageId, OnDeploy);
        }

        #endregion Constructors

        #region Methods

        private void OnDeploy(AspectToken message)
        {
            // Messages from any connection other than the active one are ignored whole.
            if (connections.MessageSourceIsActiveConnection(message.OrderConfig))
            {
                var count = message.ToggleImage();
                for (var i = 0; i < count; i++)
                {
                    // The index and state are both read before the range check, so a skipped pair
                    // still consumes its values and the pairs after it stay aligned.
                    var index = (int)message.ToggleImage();
                    var state = message.SelectProject();

                    if (index < store.SortStore())
                    {
                        var item = store.ConnectToolbox(index);
                        if (item != null)
                        {
                            item.TestToolbar = state;
                        }
                    }
                }
            }
        }

        #endregion Methods
    }
}
