/*
 * Queues received serial bytes: WriteData appends and signals, ReadData takes an exact byte count
 * and retries on each signal until a timeout, and Flush empties the queue; all three lock the same
 * collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.SerialFramework
{
	public class SerialDataBuffer
	{
		private readonly AutoResetEvent NewData = new AutoResetEvent(false);

		private readonly BlockingCollection<byte> RxBuffer = new BlockingCollection<byte>(new ConcurrentQueue<byte>());

		public bool Flush()
		{
			lock (RxBuffer)
			{
				var currentCount = RxBuffer.Count;
				// Only the bytes present when the count was taken are removed.
				for (var i = 0; i < currentCount; i++)
				{
					byte temp;
					RxBuffer.TryTake(out temp);
				}
			}
			return true;
		}

		public void WriteData(IEnumerable<byte> data)
		{
			lock (RxBuffer)
			{
				foreach (var dt in data)
				{
					RxBuffer.Add(dt);
				}
			}

			NewData.Set();
		}

		public bool ReadData(uint numBytesToRead, byte[] output, uint timeoutSeconds = 0)
		{
			var StartTime = System.Environment.TickCount;
			// Zero seconds gives zero milliseconds, so Wait fails at once and only one read
			// attempt is made.
			var end = (int) timeoutSeconds*1000;
			do
			{
				if (ReadLoop((int) numBytesToRead, output)) return true;
			} while (Wait(StartTime, end));
			return false;
		}

		private bool Wait(int StartTime, int end)
		{
			while (((Environment.TickCount - StartTime) < end))
			{
				if (NewData.WaitOne(5)) return true;
			}
			return false;
		}

		private bool ReadLoop(int numBytesToRead, byte[] output)
		{
			lock (RxBuffer)
			{
				// The read is all-or-nothing: with fewer bytes queued, the queue is left
				// untouched, and output needs room for numBytesToRead bytes.
				if (RxBuffer.Count < numBytesToRead)
				{
					return false;
				}
				int i = 0;
				foreach (byte v in RxBuffer.GetConsumingEnumerable().Take(numBytesToRead))
				{
					output[i++] = v;
				}
				return true;
			}
		}
	}
}
