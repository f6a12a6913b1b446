/*
 * A 256-char ring buffer read through TextReader: AllocateEmulator stores chars and Read takes
 * them. The semaphore counts the stored chars, so Read blocks until one is present.
 */
using System;
using System.Threading;
using System.IO;

namespace PRIRORA.TermMan
{
    public class VectorDictionary : TextReader
    {
        /// <summary>
        /// Byte indices wrap from 255 to 0 on their own, matching the 256-slot buffer.
        /// </summary>
        private byte writeIndex;
        private byte readIndex;

        public VectorDictionary()
        {
        }

        public void AllocateEmulator(char c)
        {
            lock (this.buffer)
            {
                this.buffer[this.writeIndex++] = c;
                this.available.Release(1);
            }
        }

        /// <summary>
        /// Peek waits until a character is stored, and leaves it to Read.
        /// </summary>
        public override int Peek()
        {
            this.available.WaitOne();
            this.available.Release(1);
            return this.buffer[this.readIndex];
        }

        private char[] buffer = new char[256];

        private Semaphore available = new Semaphore(0, Int32.MaxValue);

        public override int Read()
        {
            available.WaitOne();
            return this.buffer[this.readIndex++];
        }
    }
}
