using PRIRORA.AudioEngineLib;

#pragma warning disable 1692
#pragma warning disable 1591
#pragma warning disable 649

namespace AudioEngine
{
#region Classes

    /// <summary>
    /// This class passes the processing block state reported on its <see cref="DspConnections" /> to the <see cref="ProcessBlock" />s of a <see cref="ProcessStore{TBlock}" />
    /// </summary>
    internal class Assembly<T0> where T0 : ProcessBlock, ViewInvoker
    {
        #region Instance data

        private readonly DspConnections _Connections;
        private readonly ProcessStore<T0> _Store;

        #endregion

        #region Construction

        public Assembly(ProcessStore<T0> store, int length, DspConnections connections)
        {
            _Store = store;
            _Connections = connections;
            // The handler receives packets that carry block state; packets from connections other
            // than the active one are ignored.
            _Connections.CloneAssembly(length, AttachConnection);
        }

        #endregion

        #region Event handlers

        private void AttachConnection(TemplateEditor packetProcessor)
        {
            // important if this is connecting or disconnecting
            if (_Connections.MessageSourceIsActiveConnection(packetProcessor.CloneAssembly))
            {
                // Each packet is a count followed by pairs of a block length and a flag, and every
                // pair is read even when it is skipped, so the packet position stays correct.
                uint sectionCount = packetProcessor.ListDisk();

                for (int n = 0; n < sectionCount; n++)
                {
                    int blockLength = (int)packetProcessor.ListDisk();
                    bool hasFlipped = packetProcessor.ViewPackage();

                    // Ignore processing block lengths that are larger than the controller knows about
                    if (blockLength < _Store.DeployControl())
                    {
                        // A null block for a valid length is skipped without any error.
                        T0 connectable = _Store.AttachConnection(blockLength);
                        if (connectable != null)
                        {
                        connectable.SortNode = hasFlipped;
                        }
                    }
                }
            }
        }

        #endregion
    }

    #endregion
}
