using System.IO;
using System.Threading;

namespace PRIRORA.TermMan
{
	/// <summary>
	/// This class provides a read interface to the characters appended to
	/// a circular internal buffer of 256 chars.
	/// 
	/// Read() blocks until a character has been appended, and Append() waits while
	/// 256 unread characters fill the buffer.
	/// </summary>
	public class CharBufferReader : TextReader
	{
		/// <summary>
		/// Byte positions wrap from 255 to 0 on increment, which makes the 256-char buffer circular
		/// without any modulo step.
		/// </summary>
		private byte writePosition = 0;
		private byte readPosition = 0;
		private char[] buffer = new char[256];
		private Semaphore dataAvailable = new Semaphore(0, int.MaxValue);
		private Semaphore freeSpace = new Semaphore(256, 256);

		public CharBufferReader()
		{
		}

		public void Append(char value)
		{
			// The char is stored before the semaphore is released, so a reader woken by the
			// release finds it already in place. Appending threads take turns.
			freeSpace.WaitOne();
			lock (buffer)
			{
				buffer[writePosition++] = value;
			}

			dataAvailable.Release(1);
		}

		public override int Peek()
		{
			// Waits until a character has been appended, and leaves it to Read.
			dataAvailable.WaitOne();
			dataAvailable.Release(1);
			return buffer[readPosition];
		}

		public override int Read()
		{
			// Each Read consumes one semaphore count, pairing it with exactly one earlier Append.
			dataAvailable.WaitOne();

			char value = buffer[readPosition++];
			freeSpace.Release(1);
			return value;
		}
	}
}
