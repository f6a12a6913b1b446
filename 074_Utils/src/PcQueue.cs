using System;
using System.Collections.Concurrent;
using System.Threading;
using PRIRORA.UtilsLib;
using Thread = System.Threading.Thread;


namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// This is a generic producer/consumer queue using BlockingCollection and Actions.
	/// Add actions to be called in the queue with Enqueue( Action ).  They will be called 
	/// sequentially in a worker thread.
	/// 
	/// NOTE THAT THE ACTIONS RUN IN THE WORKER THREAD AND MAY ACCESS DATA SHARED WITH OTHER THREADS,
	/// SO USE LOCKS if NECESSARY.
	/// </summary>
	public class PcQueue : IDisposable
	{
		private readonly string _name;
		private readonly System.Diagnostics.TraceSource _log;
		private bool _isRunning;
		readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>( new ConcurrentQueue<Action>() );

		/// <summary>
		/// Create a producer/consumer queue with a named consumer.
		/// </summary>
		public PcQueue( string name, System.Diagnostics.TraceSource log, ThreadPriority priority = ThreadPriority.Normal )
    {
      _name = name;
      _log = log;
      _isRunning = true;
      // Background, so a worker still waiting for actions does not keep the process alive.
      Thread worker = new Thread( Consume ) { IsBackground = true  
                                                                                        ,Name = name
                                                                                        ,Priority = priority };
      worker.Start();

      ThreadManager.Add( worker );
    }

 
    /// <summary>
    /// Shutdown queue consumer.
    /// </summary>
    public void Dispose()
    {
      // CompleteAdding lets the consuming loop finish the actions already queued and then end.
      // Enqueue after this throws InvalidOperationException.
      _isRunning = false;
      _queue.CompleteAdding();
    }

 
    /// <summary>
    /// Add action.  To be executed within consumer thread.
    /// </summary>
    /// <param name="action"></param>
    public void Enqueue( Action action )
    {
      _queue.Add( action );
    }

 
    void Consume()
    {
      ThreadManager.Add();
      while ( _isRunning && !ProcessUtil.ApplicationIsShuttingDown )
      {
        try
        {
          // Blocks while the queue is empty. An exception from an action ends this pass, and the
          // while loop then starts a new one, so later actions still run.
          foreach ( Action action in _queue.GetConsumingEnumerable() )
            action();
        }
        catch ( Exception ex )
        {
          _log.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, 
                        "PcQueue Thread \"{0}\" got exception {1}", _name, ex );
          // A rethrow here is unhandled on this thread and ends the process.
          if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
            throw;
        }
      }
    }
  }
}
