/*
 * Keeps a rolling record of the most recent bytes, up to a fixed count. AddBytes feeds the bytes
 * in one at a time, and GetData returns a snapshot array, oldest first; both use the same lock.
 */
namespace PRIRORA.MidiUtilsLib.Diagnostics
{
    using System.Collections.Generic;

    public class MidiByteRecorder
    {
        readonly Queue<byte> data;
        readonly int maxBufferSize;
        readonly object _queueLock = new object();

        public MidiByteRecorder(int bufferSize)
        {
            maxBufferSize = bufferSize;
            data = new Queue<byte>(maxBufferSize);
        }

        internal void AddBytes(byte[] bytes)
        {
            foreach (var b in bytes)
                AddByte(b);
        }

        internal byte[] GetData()
        {
            lock (_queueLock)
                return data.ToArray();
        }

        void AddByte(byte b)
        {
            lock (_queueLock)
            {
                // When the buffer is full, the oldest byte is dropped to make room; with a size of
                // 100, the 101st byte evicts the first.
                if (data.Count == maxBufferSize)
                    data.Dequeue();

                data.Enqueue(b);
            }
        }
    }
}
