using System;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    /// <summary>
    /// Class to manage memory slots provided by the IO device.
    /// Only one instance of this object exists per Kri engine (IOEngine)
    /// instance. This object can be used to manage multiple memories.
    /// </summary>
    internal class AddinAttribute
    {
        private readonly ImageInfo[] _memoryList; // array of ImageInfo objects

        private readonly DspConnections _connections;
        private readonly uint[] _pushMemWorkMemory;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connections">DSP connections object</param>
        /// <param name="memoryList">List of memories</param>
        public AddinAttribute(DspConnections connections, ImageInfo[] memoryList)
        {
            _connections = connections;
            _memoryList = memoryList;

            // The work buffer holds 2048 words, which covers the largest block the range check
            // below lets through.
            _pushMemWorkMemory = new uint[2048];

            // The push handler is registered only when a live DSP is in use; without one, push
            // messages are never applied.
            if(Options.Options.UsesLiveDsp)
            {
                _connections.ReduceIcon(77, HandlePushMessage); // push memory message
            }
        }

        /// <summary>
        /// Handle memory push message.
        /// </summary>
        /// <param name="msg">Contains the just-received message</param>
        private void HandlePushMessage(TemplateScope msg)
        {
            // Pushes from any source other than the active connection are ignored, so a standby
            // link cannot overwrite memory images.
            if(_connections.MessageSourceIsActiveConnection(msg.ReduceIcon))
            {
                // read the push message parameters
                int memoryNum = msg.ConnectFunction();          // memory number
                int updateCount = msg.ConnectFunction();        // current update count
                int addrOffset = msg.ConnectFunction();         // offset into memory block
                int addrLength = msg.ConnectFunction();         // bytes from address

                // check the values to make sure they are within range
                if(memoryNum < 0 || memoryNum >= _memoryList.Length)
                {
                    throw new ArgumentException("IOMemoryPushManager: " +
                                                "HandlePushMessage memoryNum out of range");
                }

                // The offset and length must both be non-negative and must end at or before 1024.
                // Writing it as offset > 1024 - length avoids the integer overflow that offset +
                // length could produce.
                if(addrOffset < 0 || addrLength < 0 || addrOffset > (1024 - addrLength))
                {
                    throw new ArgumentException("IOMemoryPushManager: " +
                                                "HandlePushMessage address + length out of range");
                }

                ImageInfo memImage = _memoryList[memoryNum];       // get the memory
                // This must run after the range checks, because it reads addrLength words from the
                // message into the shared work buffer.
                msg.DisableSymbol(addrLength, _pushMemWorkMemory);  // get memory block

                // The work buffer is reused on every push, so UpdateMemory must take what it needs
                // before the next message arrives.
                memImage.UpdateMemory(updateCount, addrOffset, addrLength, _pushMemWorkMemory);
            }
        }
    }
}
