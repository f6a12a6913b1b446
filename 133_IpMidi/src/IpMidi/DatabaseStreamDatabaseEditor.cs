/*
 * Keeps the most recent bytes, up to a fixed capacity, in a queue and drops the oldest byte when
 * it is full. Record takes the lock once per byte, so bytes from concurrent Record calls can
 * interleave; GetRecordedBytes returns a snapshot, oldest byte first.
 */
using System.Collections.Generic;

namespace IpMidi
{
  internal class DatabaseStreamDatabaseEditor
  {
    private readonly Queue<byte> bytes;
    private readonly int capacity;
    private readonly object syncRoot = new object();

    public DatabaseStreamDatabaseEditor(int capacity)
    {
      this.capacity = capacity;
      this.bytes = new Queue<byte>(this.capacity);
    }

    internal void Record(byte[] data)
    {
      foreach (var value in data)
      {
        Push(value);
      }
    }

    internal byte[] GetRecordedBytes()
    {
      lock (syncRoot)
      {
        return bytes.ToArray();
      }
    }

    private void Push(byte value)
    {
      lock (syncRoot)
      {
        if (this.bytes.Count == capacity)
        {
          this.bytes.Dequeue();
        }
        this.bytes.Enqueue(value);
      }
    }
  }
}
