using System;
using System.IO;
using System.Threading;

namespace PRIRORA.TermMan
{
    /// <summary>
    /// Buffers chars pushed by producer threads for a reader; the semaphore counts chars that are
    /// ready, so Read blocks until one arrives, and Push waits while 256 unread chars fill the ring.
    /// </summary>
    public class WriteableReader : TextReader
    {
        private readonly Semaphore available;
        private readonly Semaphore free;
        private readonly char[] buffer;
        /// <summary>
        /// Byte indices wrap at 256, matching the buffer length, so the buffer is used as a ring.
        /// </summary>
        private byte writeIndex;
        private byte readIndex;
        public WriteableReader()
        {
            available = new Semaphore(0, Int32.MaxValue);
            free = new Semaphore(256, 256);
            buffer = new char[256];
        }
        public void Push(char value)
        {
            // The combining threads of several sources push at once: one at a time, or two take one slot.
            free.WaitOne();
            lock (buffer)
                buffer[writeIndex++] = value;
            available.Release(1);
        }

        /// <summary>
        /// Waits until a char is ready, and leaves it to Read.
        /// </summary>
        public override int Peek()
        {
            available.WaitOne();
            available.Release(1);
            return buffer[readIndex];
        }
        public override int Read()
        {
            available.WaitOne();
            char value = buffer[readIndex++];
            free.Release(1);
            return value;
        }
    }
}
