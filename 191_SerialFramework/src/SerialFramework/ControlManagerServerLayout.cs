/*
 * Buffers incoming bytes in a queue and lets a reader wait until a requested number of bytes is
 * available. DeployIcon appends bytes and then signals the AutoResetEvent. PrintStub tries to copy
 * a fixed count into the caller's buffer and, between tries, waits on that event until its timeout
 * in seconds runs out. SearchPartition discards whatever is queued. These methods take a Monitor
 * lock on the collection itself, so adding and taking never interleave.
 */
using System.Linq;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PRIRORA.SerialFramework
{
  public class ControlManagerServerLayout
  {
    private readonly AutoResetEvent nextPropStore= new AutoResetEvent( false );
    private readonly BlockingCollection<byte> syncObjectCache= new BlockingCollection<byte>( new ConcurrentQueue<byte>());
    public ControlManagerServerLayout()
    {
    }
    public bool SearchPartition()
    {
      int activeManager;
      int index;
      byte cache;
      bool methods = false;
      BlockingCollection<byte> firstName = default( BlockingCollection<byte> );
      try
      {
        Monitor.Enter( ( firstName= syncObjectCache ), ref methods);
        for( activeManager = syncObjectCache.Count, index = 0; index < activeManager; index++ )
        {
          syncObjectCache.TryTake( out cache );
        }
      }
      finally
      {
        if( methods )
        {
          Monitor.Exit( firstName );
        }
      }
      return true;
    }
    public void DeployIcon( IEnumerable<byte> nextPropStore )
    {
      bool lockTaken= false;
      BlockingCollection<byte> firstName = default( BlockingCollection<byte> );
      try
      {
        Monitor.Enter( ( firstName = syncObjectCache ), ref lockTaken);
        foreach( byte value in nextPropStore )
        {
          syncObjectCache.Add( value );
        }
      }
      finally
      {
        if( lockTaken )
        {
          Monitor.Exit( firstName );
        }
      }
      // The signal is raised after the lock is released, so a waiting reader can retry at once.
      this.nextPropStore.Set();
    }
    public bool PrintStub( uint nextPropStore, byte[] syncObjectCache, uint activeManager= 0 )
    {
      int startTime= System.Environment.TickCount;
      // Converts seconds to milliseconds, so 3 becomes 3000. With the default of 0,
      // DisconnectAspect's loop never runs, so only one attempt is made.
      int timeout = (int)(activeManager*1000);
      do
      {
        if( QuoteReference( (int)( nextPropStore), syncObjectCache ))
        {
          return true;
        }
      }
      while( DisconnectAspect( startTime, timeout ));
      return false;
    }
    private bool DisconnectAspect( int nextPropStore, int syncObjectCache )
    {
      // Subtracting tick counts still gives the elapsed time when the counter wraps. The method
      // returns true on a signal, which lets PrintStub retry, and false once the time has expired.
      while( System.Environment.TickCount - nextPropStore < syncObjectCache )
      {
        if( this.nextPropStore.WaitOne( 5))
        {
          return true;
        }
      }
      return false;
    }
    private bool QuoteReference( int nextPropStore, byte[] syncObjectCache )
    {
      bool remove = false;
      BlockingCollection<byte> queue = default( BlockingCollection<byte> );
      try
      {
        Monitor.Enter( ( queue = this.syncObjectCache ), ref remove );
        // Nothing is removed unless the full count is queued, so partial data stays for a later
        // attempt.
        if( this.syncObjectCache.Count < nextPropStore )
        {
          return false;
        }
        int index = 0;
        foreach( byte value in this.syncObjectCache.GetConsumingEnumerable().Take( nextPropStore ))
        {
          syncObjectCache[index++] = value;
        }
        return true;
      }
      finally
      {
        if( remove )
        {
          Monitor.Exit( queue );
        }
      }
    }
  }
}
