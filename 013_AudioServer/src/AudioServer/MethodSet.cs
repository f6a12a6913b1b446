/*
 * Collects per-slot meter values (level, peak, overload) and sends them as one packet about every
 * 100 ms from a background thread started in the constructor. Each setter stores into the slot
 * object and adds the slot to a dirty set under a lock. The thread swaps that set out and rewrites
 * only the changed slots into a packet it keeps between rounds. It sends the whole packet every
 * round, even when nothing changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace AudioServer
{
  internal class MethodSet
  {
    static readonly TraceSource trace = new SeverityTraceSource("DawMeterDataCollator");
    static readonly IThrottles traceThrottle = new HotThrottler(0.2, 1000, 0.5);

    private class MeterSlot
    {
      byte level;
      byte peak;
      bool overload;

      public byte Level
      {
        get
        {
          return level;
        }

        set
        {
          level = value;
        }
      }

      public byte Peak
      {
        get
        {
          return peak;
        }

        set
        {
          peak = value;
        }
      }

      public bool Overload
      {
        get
        {
          return overload;
        }

        set
        {
          overload = value;
        }
      }
    }

    private const int HeaderSize = 20;
    /// <summary>
    /// Bytes per slot in the packet: level, peak and overload.
    /// </summary>
    public const int lastLog = 3;
    private const int TxPeriodMs = 100;

    readonly int slotCount;
    readonly ImageAttribute meterSender;
    readonly object dirtySlotsLock = new object();
    /// <summary>
    /// Slots changed since the last send, or null when none have changed; the send thread replaces
    /// it with null each round, so writers start a fresh set.
    /// </summary>
    HashSet<int> dirtySlots;
    readonly MeterSlot[] slots;

    public MethodSet(int numSlots, ImageAttribute sender)
    {
      slotCount = numSlots;
      meterSender = sender;
      slots = new MeterSlot[numSlots];
      for (int slot = 0; slot < numSlots; slot++)
      {
	      slots[ slot ] = new MeterSlot();
      }

      Thread thread = new Thread(MeterTxThread) {IsBackground = true, Name = "DAW Meter Tx Thread"};
      ThreadManager.Add(thread);
      thread.Start(slotCount);
    }

    /// <summary>
    /// Out-of-range slots are ignored without a trace, as in the two setters below.
    /// </summary>
    public void DetachDirectory(int slot, byte level)
    {
	    if ( IsValidSlot( slot ) ) {
		    slots[ slot ].Level = level;
		    MarkDirty( slot );
	    }
    }

    public void SaveAssembly(int slot, byte peak)
    {
	    if ( IsValidSlot( slot ) ) {
		    slots[ slot ].Peak = peak;
		    MarkDirty( slot );
	    }
    }

    public void CloseAssistant(int slot, bool overload)
    {
	    if ( IsValidSlot( slot ) ) {
		    slots[ slot ].Overload = overload;
		    MarkDirty( slot );
	    }
    }

    void MarkDirty(int slot)
    {
	    lock ( dirtySlotsLock ) {
		    if ( dirtySlots == null ) {
			    dirtySlots = new HashSet<int>();
		    }
		    dirtySlots.Add( slot );
	    }
    }

    byte[] CreatePacket()
    {
      // A 20-byte header followed by lastLog bytes per slot, so 4 slots make 32 bytes.
      return new byte[slotCount * lastLog + HeaderSize];
    }

    void WriteHeader(byte[] packet)
    {
      Buffer.BlockCopy(BuildHeader(), 0, packet, 0, HeaderSize);
    }

    void WriteSlot(byte[] packet, int slot, MeterSlot meter)
    {
      if (slot < slotCount)
      {
        byte level = meter.Level;
        byte peak = meter.Peak;
        byte overload = (byte)(meter.Overload ? 1 : 0);
        // Slot 5 starts at 5 * 3 + 20 = 35, with peak at 36 and overload at 37.
        int offset = slot * lastLog + HeaderSize;
        packet[offset] = level;
        packet[offset + 1] = peak;
        packet[offset + 2] = overload;
      }
    }

    bool IsValidSlot(int slot)
    {
	    return ( slot >= 0 ) && ( slot < slotCount );
    }

    void MeterTxThread(object numSlotsParam)
    {
      ThreadManager.Add();
      // slotCount arrives boxed through Thread.Start, so its type is checked before use.
      if (!(numSlotsParam is int))
      {
        trace.TraceEvent(TraceEventType.Error, 0, "MeterTxThread passed invalid parameter {0} for number of meter slots.", numSlotsParam);
      }
      else
      {
        int numSlots = (int)numSlotsParam;
        // Header and every slot are written once, so later rounds only need to patch dirty slots.
        byte[] packet = CreatePacket();
        WriteHeader(packet);
        for (int slot = 0; slot < numSlots; slot++)
        {
	        WriteSlot( packet, slot, slots[ slot ] );
        }

        while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
        {
          try
          {
            int startTicks = Environment.TickCount;
            HashSet<int> changedSlots;
            lock (dirtySlotsLock)
            {
	            // The set is taken and cleared in one locked step, so a slot marked during the
	            // send is kept for the next round.
	            changedSlots = dirtySlots;

	            dirtySlots = null;
            }

            if (changedSlots != null)
            {
              foreach (int changedSlot in changedSlots)
              {
	              WriteSlot( packet, changedSlot, slots[ changedSlot ] );
              }
            }

            meterSender.AttachWindow(packet);
            int elapsed = Environment.TickCount - startTicks;
            // Sleeps for the rest of the period, clamped to 0..100 ms: a 30 ms round sleeps 70 ms,
            // and a 150 ms round does not sleep.
            Thread.Sleep(RangeLimitHelper.RangeLimit(TxPeriodMs - elapsed, 0, TxPeriodMs));
          }
          catch (Exception ex)
          {
            if (!traceThrottle.ShouldThrottle())
            {
              trace.TraceEvent(TraceEventType.Error, 0, "CommsThread: Exception {0}.", ex);
            }

            // A full-period sleep after a failure keeps a repeating exception from spinning the
            // loop.
            Thread.Sleep(TxPeriodMs);
          }
        }
      }
    }

    /// <summary>
    /// Five 4-byte integers in BitConverter's byte order at offsets 0, 4, 8, 12 and 16; the last
    /// one is the highest slot index, slotCount - 1.
    /// </summary>
    byte[] BuildHeader()
    {
      byte[] header = new byte[HeaderSize];
      Buffer.BlockCopy(BitConverter.GetBytes(2), 0, header, 0, 4);
      Buffer.BlockCopy(BitConverter.GetBytes(0), 0, header, 4, 4);
      Buffer.BlockCopy(BitConverter.GetBytes(0), 0, header, 8, 4);
      Buffer.BlockCopy(BitConverter.GetBytes(0), 0, header, 12, 4);
      Buffer.BlockCopy(BitConverter.GetBytes(slotCount - 1), 0, header, 16, 4);
      return header;
    }
  }
}
