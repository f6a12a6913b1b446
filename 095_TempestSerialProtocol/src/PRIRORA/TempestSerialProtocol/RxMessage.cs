using System;
using PRIRORA.SerialFramework;
using PRIRORA.UtilsLib.MemoryPool;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.TempestSerialProtocol
{
  /// <summary>
  /// Sub-class that extends the SerialFramework.Rx class by allocating certain buffer sizes and addributes that are specific to the 
  /// Tempest Serial Protocol. Includes static methods for allocation and free. Use these instead of the contructor.
  /// </summary>
  public sealed class RxMessage : PRIRORA.SerialFramework.RxMessage
  {
    // Byte offset positions within the message where certain items are expected to be positioned.
    private const int codePosition = 0;
    private const int lengthPosition = 1;
    private const int headerLength = 2;
    private const int maxPayloadLength = 255;

    private static int allocatedCount;

    public RxMessage() : base(headerLength, 255, codePosition, lengthPosition) { }

    private static readonly MemoryPool<RxMessage> pool = new MemoryPool<RxMessage>(true);
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("RxMessage");

    /// <summary>
    /// Allocate a message to put received data into.
    /// </summary>
    /// <returns></returns>
    public static RxMessage Allocate()
    {
      // The count is raised before the pool hands out a message and lowered in Return; each
      // Allocate needs exactly one Return.
      System.Threading.Interlocked.Increment(ref allocatedCount);
      return pool.Get();
    }

    /// <summary>
    /// Return a message after we're finished with it.
    /// </summary>
    /// <param name="message"></param>
    public static void Return(RxMessage message)
    {
      pool.Free(message);

      System.Threading.Interlocked.Decrement(ref allocatedCount);
      // This compares the value after the decrement, so a warning fires whenever more than 16
      // messages remain out after a return.
      if (allocatedCount > 16) trace.TraceEvent(TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", allocatedCount);
      else if (allocatedCount < 0) trace.TraceEvent(TraceEventType.Error, 0, "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
    }

    /// <summary>
    /// The checksum is the byte sum of code, length and payload, wrapping modulo 256. For example,
    /// code 3, length 2 and payload 250, 10 give 265, which wraps to 9.
    /// </summary>
    public bool CheckCrc()
    {
      byte total = Code;
      total += PayloadLength;

      for (int i = 0; i < PayloadLength; i++) total += PayloadBuffer[i];
      // The checksum byte sits immediately after the last payload byte.
      return total == PayloadBuffer[PayloadLength];
    }
  }
}
