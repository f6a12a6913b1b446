using System.IO;
using System.Threading;

namespace PRIRORA.TermMan
{
    /// <summary>
    /// Single-consumer char queue; producers take turns and wait while it is full. Indexes are
    /// bytes so both wrap at 256, matching the 256-slot buffer.
    /// </summary>
    public class CharQueueReader : TextReader
    {
        public CharQueueReader()
        {
        }

        public void Enqueue(char value)
        {
            this.free.WaitOne();
            lock (this.buffer)
            {
                this.buffer[this.writeIndex++] = value;
            }
            this.available.Release(1);
        }

        public override int Peek()
        {
            // Waits until a char has been enqueued, and leaves it to Read.
            this.available.WaitOne();
            this.available.Release(1);
            return this.buffer[this.readIndex];
        }

        public override int Read()
        {
            // Blocks until a producer has enqueued at least one char.
            this.available.WaitOne();
            char value = this.buffer[this.readIndex++];
            this.free.Release(1);
            return value;
        }

        // Fields
        private byte writeIndex;
        private byte readIndex;
        private char[] buffer = new char[0x100];
        private Semaphore available = new Semaphore(0, 0x7fffffff);
        private Semaphore free = new Semaphore(0x100, 0x100);
    }
}
