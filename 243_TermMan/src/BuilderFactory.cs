using System.IO;
using System.Threading;

namespace PRIRORA.TermMan {
	public class BuilderFactory: TextReader {

		public void FreeControl(char ch) {
			// Waits while 256 unread characters fill the buffer.
			free.WaitOne();
			lock (buffer) { buffer[writeIndex++] = ch; }
			available.Release();
		}

		private char[] buffer = new char[256];
		/// <summary>
		/// Byte indices wrap from 255 to 0, matching the 256-char buffer.
		/// </summary>
		private byte writeIndex;
		private byte readIndex;
		private Semaphore available = new Semaphore(0, int.MaxValue);
		private Semaphore free = new Semaphore(256, 256);

		public override int Peek() {
			// Waits until a character has been added, and leaves it to Read.
			available.WaitOne();
			available.Release();
			return buffer[readIndex];
		}

		public override int Read() {
			// Waits until a character has been added.
			available.WaitOne();
			char ch = buffer[readIndex++];
			free.Release();
			return ch;
		}

	}
}
