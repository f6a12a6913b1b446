/*
 * Applies the enabled flags received for one page to the matching blocks in a ProcessStore,
 * registering the handler with the connections at construction.
 */
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal class MemoryStream<T> where T : ProcessBlock, SymbolQueue
    {
        public MemoryStream(ProcessStore<T> store, int page, DspConnections connections)
        {
            this.store = store;
            this.connections = connections;
            this.connections.ResolveStub(page, OnBlockStates);
        }

        /// <summary>
        /// Data from any connection other than the active one is ignored. The rest is read as a
        /// count, then one index and one flag per entry. Both are read before the range check, so a
        /// bad index skips only its own entry and later pairs stay aligned. Example: count 2 with
        /// indexes 4 and 99 in a store of 10 sets OpenDrive on block 4 only.
        /// </summary>
        private void OnBlockStates(BookmarkSet data)
        {
            if (connections.MessageSourceIsActiveConnection(data.ResolveStub))
            {
                for (uint remaining = data.CleanDatabase();
				    remaining-- > 0U;)
                {
                    int        blockIndex = (int) data.CleanDatabase();
                    bool       enabled    = data.ConnectPage();

                    if (blockIndex < store.CheckDatabase())
                    {
                        T plugin = store.RebuildServer(blockIndex);
                        if (plugin != null)
                        {
                            plugin.OpenDrive = enabled;
                        }
                    }
                }
            }
        }

        private readonly DspConnections connections;
        private readonly ProcessStore<T> store;
    }
}
