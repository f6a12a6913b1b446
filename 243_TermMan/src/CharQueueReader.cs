using System.IO;
using System.Threading;

namespace PRIRORA.TermMan
{
    /// <summary>
    /// Single-consumer char queue; indexes are bytes so both wrap at 256, matching the 256-slot
    /// buffer.
    /// </summary>
    public class CharQueueReader : TextReader
    {
        public CharQueueReader()
        {
        }

        public void Enqueue(char value)
        {
            this.buffer[this.writeIndex++] = value;
            this.available.Release(1);
        }

        public override int Peek()
        {
            return this.buffer[this.readIndex];
        }

        public override int Read()
        {
            // Blocks until a producer has enqueued at least one char.
            this.available.WaitOne();
            return this.buffer[this.readIndex++];
        }

        // Fields
        private byte writeIndex;
        private byte readIndex;
        private char[] buffer = new char[0x100];
        private Semaphore available = new Semaphore(0, 0x7fffffff);
    }
}
