/*
 * Queues published characters in a 256-slot ring for readers; a semaphore counts unread
 * characters, so Read blocks until one arrives.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Concurrent;

namespace PRIRORA.TermMan
{
	public class PageQueue : TextReader
	{
		private char[] m_data = new char[256];
		/// <summary>
		/// Byte indices wrap from 255 to 0, so the 256-char array acts as a ring.
		/// </summary>
		private byte m_firstNdx;
		private byte m_ndx;

		private Semaphore semaphore = new Semaphore(0, Int32.MaxValue);

		public PageQueue()
		{
		}
		
		public void PublishTreeNode(char chr)
		{
			lock (m_data)
			{
				m_data[m_ndx++] = chr;
			}
			semaphore.Release();
		}
		
		public override int Peek()
		{
			// Waits until a char is published, and leaves it to Read.
			semaphore.WaitOne();
			semaphore.Release();
			return m_data[m_firstNdx];
		}

		public override int Read()
		{
			semaphore.WaitOne();
			return m_data[m_firstNdx++];
		}
	}
}
