/*
 * Producer/consumer reader over a 256-char ring: the semaphores count free and filled slots, so
 * CloneOptions blocks while the ring is full and Read blocks while it is empty.
 */
using System.IO;
using System.Threading;

namespace PRIRORA.TermMan
{
	public class SymbolAttribute : TextReader
	{
		/// <summary>
		/// Byte indices wrap from 255 to 0 by themselves, matching the buffer size.
		/// </summary>
		private byte writeIndex;
		private byte readIndex;
		private readonly char[] buffer = new char[256];
		private readonly Semaphore available = new Semaphore(0, int.MaxValue);
		private readonly Semaphore space = new Semaphore(256, 256);

		public SymbolAttribute()
		{
		}

		public void CloneOptions(char currentFilter)
		{
			space.WaitOne();
			buffer[writeIndex++] = currentFilter;
			available.Release();
		}

		public override int Peek()
		{
			return buffer[readIndex];
		}

		public override int Read()
		{
			available.WaitOne();
			char c = buffer[readIndex++];
			space.Release();
			return c;
		}
	}
}
