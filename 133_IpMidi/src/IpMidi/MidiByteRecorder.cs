/*
 * Keeps a rolling window of the most recent queueSize bytes and drops the oldest as new ones
 * arrive. AddBytes enqueues each byte under its own lock, and GetData copies the window out under
 * the same lock. A copy taken while AddBytes is running can therefore hold only part of that
 * array.
 */
using System.Collections.Generic;

namespace IpMidi
{
    internal class MidiByteRecorder
    {
        private readonly int queueSize_;
        private readonly object lockObject_ = new object();
        private readonly Queue<byte> bytesQueue_;

        public MidiByteRecorder(int queueSize)
        {
            queueSize_ = queueSize;
            bytesQueue_ = new Queue<byte>(queueSize_);
        }

        internal void AddBytes(byte[] bytes)
        {
            foreach (var t in bytes)
                EnqueueByte(t);
        }

        internal byte[] GetData()
        {
            lock (lockObject_)
            {
                return bytesQueue_.ToArray();
            }
        }

        private void EnqueueByte(byte t)
        {
            lock (lockObject_)
            {
                // With size 3 holding 1, 2, 3, adding 4 leaves 2, 3, 4.
                if (bytesQueue_.Count == queueSize_)
                    bytesQueue_.Dequeue();
                bytesQueue_.Enqueue(t);
            }
        }
    }
}
