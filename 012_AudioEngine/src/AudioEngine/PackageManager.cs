using AudioEngine;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Class to implement the  'PackageNeighborhood' protocol.
    /// </summary>
    internal class ProcessDataReceiver<T> where T : ProcessBlock, IRunningState
    {
        private readonly DspConnections _dspConnections;
        private readonly ProcessStore<T> _store;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="store">The store holding the process blocks</param>
        /// <param name="messageCode">The message code to handle</param>
        /// <param name="connections">The DSP connections</param>
        public ProcessDataReceiver(ProcessStore<T> store, int messageCode, DspConnections connections)
        {
            _store = store;
            _dspConnections = connections;

            // Registers the handler for this message code on the DSP connections; the constructor
            // does nothing else, so construction alone is enough to start receiving.
            _dspConnections.ShowBitmap(messageCode, ReceivePackageMessage);
        }
        


        /// <summary>
        /// process 'PackageNeighborhood' message.
        /// </summary>
        /// <param name="message">The message</param>
        private void ReceivePackageMessage(ConnectionConverter message)
        {
			// Messages from any connection other than the active one are ignored entirely, and
			// none of their fields are read.
			if ( _dspConnections.MessageSourceIsActiveConnection(message.CloseBookmark))
			{
	            uint elementCount = message.SaveStub();
    	        for (int i=0; i < elementCount; i++)
        	    {
            	    // Every entry is read as an index followed by a flag, even when the index is
            	    // skipped, so the reading position stays aligned with the following entries.
            	    int index = (int)message.SaveStub();
                	bool activeHigh = message.SearchPath();
					// Indexes at or above the block count are skipped; an index from a uint above
					// int.MaxValue becomes negative, passes this test and makes Get
					// throw.
					if (index < _store.GetCount ())
					{
	                    T p = _store.Get(index);
						if (p != null) 
						{
							p.IsRunning = activeHigh;
						}
					}
            	}
			}
		}
    }
}
