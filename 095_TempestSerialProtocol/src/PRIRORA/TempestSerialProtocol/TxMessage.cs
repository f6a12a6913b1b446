using System;
using PRIRORA.SerialFramework;
using PRIRORA.UtilsLib.MemoryPool;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;

namespace PRIRORA.TempestSerialProtocol
{
  /// <summary>
  /// Sub-class that extends the <see cref="SerialFramework.TxMessage"/> class by allocating certain buffer sizes and addributes that are specific to the 
  /// Tempest Serial Protocol. Includes static methods for allocation and free. Use these instead of the constructor.
  /// </summary>
  public sealed class TxMessage : PRIRORA.SerialFramework.TxMessage
  {
    #region static data

    private static readonly SeverityTraceSource
  trace;

    #endregion
    #region Constants

    // The first byte in every message.
    public const int StartCode = 255;

    /// <summary>
    /// A new leak warning is only traced once the number of allocated TxMessages has grown by more than this number since the last warning.
    /// </summary>
    private const int warningIncrement = 500;

    /// <summary>
    /// When the number of TxMessages that have been allocated goes above this number (and has increased by more than 500 since the last warning), 
    /// a warning is traced to indicate that a leak of TxMessages may exist (someone might not be calling TxMessage.Return).
    /// </summary>
    private const int warningThreshold = 1000;

    #endregion
    #region Local data

    private static int lastWarnedCount;

    #endregion
    #region Constructors and finalizes

    static TxMessage()
    {
      trace = new SeverityTraceSource("TxMessage", System.Diagnostics.SourceLevels.Information);
      // Registration runs once, when the type is first used, and adds the diagnostic command to
      // the shared interpreter.
      RegisterCommands();
    }

    public TxMessage() : base(bufferSize, true) { }

    #endregion
    #region Helper methods

    /// <summary> 
    /// Add the TxMessage to the main command interpreter level.
    /// </summary>
    private static void RegisterCommands()
    {
      Singleton<Interp>.Instance.FindOrAddLevel("TxMessage", "Tx Message Diagnostics").AddCmd(new
        Cmd("AllocateCount", "Show how many TxMessages are currently allocated.", ShowAllocateCount));
    }

    /// <summary>
    /// Update the client with the number of TxMessages that currently exist.
    /// </summary>
    private static void ShowAllocateCount()
    {
      Console.WriteLine(string.Format("{0} TxMessages currently allocated. Last warned count {1} (0 means never warned).", allocatedCount, lastWarnedCount));
    }

    #endregion
    #region Static message allocation and free

    private const int bufferSize = 1024;  //Buffer size for TxMessages

    private static readonly MemoryPool<TxMessage> pool = new MemoryPool<TxMessage>(true);

    private static int allocatedCount;

    public static TxMessage Allocate(byte code)
    {
      System.Threading.Interlocked.Increment(ref allocatedCount);

      // This is a snapshot taken after the increment; other threads may move the count before the
      // checks below.
      int count = allocatedCount;

      // More than 1000 tx messages can imply a leak...
      if (count >= warningThreshold && count > lastWarnedCount + warningIncrement)
      {
        trace.TraceEvent(TraceEventType.Warning, 0, "Possible leak of TxMessages, count now {0}. Is someone not calling TxMessage.Return?", count);
        // This is updated without locking, so concurrent callers may both warn or overwrite each
        // other's value.
        lastWarnedCount = count;
      }

      var result = pool.Get();
      // Every framed message starts with the start code, then the command code, then an address
      // byte.
      result.AddByte(StartCode);
      result.AddByte(code);
      result.AddByte(0);   // Addresses 0 (All) unless another is specified
      return result;
    }

    /// <summary>
    /// No framing bytes are added and no leak check is done; the caller supplies the whole message,
    /// and the count still needs a matching Return.
    /// </summary>
    public static TxMessage AllocateRaw(byte[] allData)
    {
      System.Threading.Interlocked.Increment(ref allocatedCount);
      var result = pool.Get();
      for (int i = 0; i < allData.Length; i++) result.AddByte(allData[i]);
      return result;
    }

    public static void Return(TxMessage message)
    {
      pool.Free(message);
      System.Threading.Interlocked.Decrement(ref allocatedCount);
      // Only an underflow is reported here, because leak warnings come from Allocate.
      if (allocatedCount < 0) trace.TraceEvent(TraceEventType.Error, 0, "More TxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
    }

    #endregion
  }
}
