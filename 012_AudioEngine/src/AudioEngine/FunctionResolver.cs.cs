/*
 * Routes memory push messages from the DSP to the ViewStream registered for their memory number.
 * The constructor registers HandleMemoryPushMessage for network message 77, but only when the live
 * DSP option is set. Each message carries four integers (memory number, daisy-chain index,
 * address, length) and then that many 32-bit words. The words are copied into one 2048-entry
 * buffer that every message reuses, and that buffer is passed to the target's UpdateMemory.
 */
using System;
using PRIRORA.AudioEngineLib;
using Options;

namespace AudioEngine
{
    /// <summary>
    /// Deals with MemoryPushMessages pushed from the DSP
    /// </summary>
    internal class FunctionResolver
    {
        private readonly ViewStream[] _memoryCallbackLookup;

        private readonly DspConnections _parentConnection;

        private readonly uint[] _memoryStore;


        public FunctionResolver(DspConnections parent, ViewStream[] memoryCallbackLookup)
        {
            _parentConnection = parent;
            _memoryCallbackLookup = memoryCallbackLookup;

            // The range check caps length at 1024 minus address, so at most 1024 words are ever
            // written into this buffer.
            _memoryStore = new uint[2048];

            // Without the live DSP option no handler is registered, and push messages never reach
            // this class.
            if (Options.Options.UsesLiveDsp)
            {
                _parentConnection.RegisterNetwork(77, HandleMemoryPushMessage);
            }
        }


        /// <summary>
        /// Passes the memory update in this message to the ViewStream registered for its memory number
        /// </summary>
        private void HandleMemoryPushMessage(QueueLoader message)
        {
            // Messages from any source other than the active connection are dropped without
            // reading or error.
            if (_parentConnection.MessageSourceIsActiveConnection(message.MessageSource))
            {
                var memoryNum = message.ReadInt();
                var daisyIndex = message.ReadInt();
                var address = message.ReadInt();
                var length = message.ReadInt();

                if (memoryNum < 0 || memoryNum >= _memoryCallbackLookup.Length)
                    throw new ArgumentException(
                        "IOMemoryPushManager: HandlePushMessage memoryNum out of range");

                // Comparing length with 1024 minus address avoids overflowing address plus length.
                // With address 1000, a length of 24 passes and 25 throws.
                if (address < 0 || length < 0 || length > 1024 - address)
                    throw new ArgumentException(
                        "IOMemoryPushManager: HandlePushMessage address + length out of range");

                var callback = _memoryCallbackLookup[memoryNum];
                
                // Only the first length entries come from this message. Later entries keep values
                // from earlier messages.
                message.ReadMultipleUInt32(length, _memoryStore);

                callback.UpdateMemory(daisyIndex, address, length, _memoryStore);
           }
        }
        
    }
}
