using System.IO;
using System.Threading;

namespace PRIRORA.TermMan
{
	/// <summary>
	/// This class provides a read interface to the characters appended to
	/// a circular internal buffer of 256 chars.
	/// 
	/// Read() blocks until a character has been appended.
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

		public CharBufferReader()
		{
		}

		public void Append(char value)
		{
			// The char is stored before the semaphore is released, so a reader woken by the
			// release finds it already in place.
			buffer[writePosition++] = value;

			dataAvailable.Release(1);
		}

		public override int Peek()
		{
			return buffer[readPosition];
		}

		public override int Read()
		{
			// Each Read consumes one semaphore count, pairing it with exactly one earlier Append.
			dataAvailable.WaitOne();

			return buffer[readPosition++];
		}
	}
}
