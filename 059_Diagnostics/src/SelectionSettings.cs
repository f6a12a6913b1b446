using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
   /// <summary>
   ///    Tracks <see cref="DispatcherOperation"/>s queued through the <see cref="Dispatcher"/>.
   /// </summary>
   internal sealed class SelectionSettings : IDisposable
   {
      private static readonly    SeverityTraceSource Tracer = new SeverityTraceSource("OperationsTracker", true);
      /// <summary>
      /// Keyed by the DispatcherOperation instance so that the dequeue, complete and abort
      /// callbacks can find their wrapper.
      /// </summary>
      private readonly ConcurrentDictionary< DispatcherOperation, XmlFileSerializer > _operations = new ConcurrentDictionary< DispatcherOperation, XmlFileSerializer >();
      private readonly DirectoryInfo _monitors = new DirectoryInfo();
      /// <summary>
      /// Guarded by locking the list itself; readers get copies through LaggyOperations.
      /// </summary>
      private readonly List< XmlFileSerializer > _laggyOperations = new List< XmlFileSerializer >();
      private uint _laggyCompletionTimeThresholdMilliseconds;

      /// <summary>
      ///    Initialises a new instance of the <see cref="SelectionSettings"/> class with default settings.
      /// </summary>
      public SelectionSettings()
      {
         LaggyCompletionTimeThresholdMilliseconds = DefaultLaggyCompletionTimeThresholdMilliseconds;
      }

      /// <summary>
      ///    Gets or sets if operations completing above this value are considered laggy.
      ///    Default value is 20.
      /// </summary>
      public uint LaggyCompletionTimeThresholdMilliseconds
      {
         get { return _laggyCompletionTimeThresholdMilliseconds; }
         set { _laggyCompletionTimeThresholdMilliseconds = value; }
      }

      /// <summary>
      ///    Gets the <see cref="DirectoryInfo"/> holding the monitors notified of tracked operations.
      /// </summary>
      public DirectoryInfo Monitors
      {
         get { return _monitors; }
      }

      /// <summary>
      ///    Gets all <see cref="XmlFileSerializer"/>s which exceeded the defined laggy
      ///    completion time threshold as defined in <see
      ///    cref="LaggyCompletionTimeThresholdMilliseconds"/>.
      /// </summary>
      /// <returns>
      ///    All <see cref="XmlFileSerializer"/> s which exceeded the defined laggy
      ///    completion time threshold.
      /// </returns>
      public XmlFileSerializer[] LaggyOperations
      {
         get
         {
            lock( _laggyOperations )
               return _laggyOperations.ToArray();
         }
      }

      /// <summary>
      ///    Clears this tracker of all of its data.
      /// </summary>
      public void Clear()
      {
         // Dropped wrappers stay hooked to their operations' events until those finish; later
         // callbacks for them return null.
         _operations.Clear();

         foreach( DirectoryService monitor in _monitors.Monitors )
            monitor.Clear();

         ClearLaggyOperations();
      }

      /// <summary>
      ///    Called when an operation is queued to the <see cref="Dispatcher"/>.
      /// </summary>
      /// <param name="operation">
      ///    The operation.
      /// </param>
      /// <returns>
      ///    The <see cref="XmlFileSerializer"/> which wraps the specified <see
      ///    cref="DispatcherOperation"/>. This can be used to track its status over time.
      /// </returns>
      public XmlFileSerializer OperationQueued( DispatcherOperation operation )
      {
         var ret = new XmlFileSerializer( operation );
         // TryAdd ignores a second queue of the same operation, but the new wrapper is still
         // returned and shown to monitors.
         _operations.TryAdd( operation, ret );

         foreach( DirectoryService monitor in _monitors.Monitors )
            monitor.OnOperationQueued( ret );

         return ret;
      }

      /// <summary>
      ///    Called when an operation has passed through the event queue.
      /// </summary>
      /// <param name="operation">
      ///    The operation.
      /// </param>
      /// <returns>
      ///    The <see cref="XmlFileSerializer"/> which wraps the specified <see
      ///    cref="DispatcherOperation"/>, or <see langword="null"/> if the operation wasn't
      ///    tracked.
      /// </returns>
      public XmlFileSerializer OperationDequeued( DispatcherOperation operation )
      {
         XmlFileSerializer op;
         if( !_operations.TryGetValue( operation, out op ) )
            return null;

         // Re-reads the priority so that the pending timestamp is set or cleared to match the
         // queue state.
         op.RefreshPendingState();
         return op;
      }

      /// <summary>
      ///    Called when an operation is completed.
      /// </summary>
      /// <param name="operation">
      ///    The operation.
      /// </param>
      /// <returns>
      ///    The <see cref="XmlFileSerializer"/> which wraps the specified <see
      ///    cref="DispatcherOperation"/>, or <see langword="null"/> if the operation wasn't
      ///    tracked.
      /// </returns>
      public XmlFileSerializer OperationCompleted( DispatcherOperation operation )
      {
         XmlFileSerializer op;
         // Removed first so that a late abort or a repeat completion for the same operation finds
         // nothing and returns null.
         if( !_operations.TryRemove( operation, out op ) )
            return null;

         // Checked first so that Name's reflection and the formatting cost are paid only when
         // verbose tracing is on.
         if( Tracer.Switch.ShouldTrace( System.Diagnostics.TraceEventType.Verbose ) )
            Tracer.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "{0} took {1} ms to complete", op.Name, op.MillisecondsProcessing );

         foreach( DirectoryService monitor in _monitors.Monitors )
            monitor.OnOperationFinished( op );

         // Unavailable (-1) never exceeds the unsigned threshold, so operations with unknown
         // timing are never listed as laggy.
         if( op.MillisecondsProcessing > LaggyCompletionTimeThresholdMilliseconds )
            AddLaggyOperation( op );

         return op;
      }

      /// <summary>
      ///    Called when an operation is aborted.
      /// </summary>
      /// <param name="operation">
      ///    The operation.
      /// </param>
      /// <returns>
      ///    The <see cref="XmlFileSerializer"/> which wraps the specified <see
      ///    cref="DispatcherOperation"/>, or <see langword="null"/> if the operation wasn't
      ///    tracked.
      /// </returns>
      public XmlFileSerializer OperationAborted( DispatcherOperation operation )
      {
         XmlFileSerializer op;
         // Aborted operations are never checked against the laggy threshold because they have no
         // processing time.
         if( !_operations.TryRemove( operation, out op ) )
            return null;

         foreach( DirectoryService monitor in _monitors.Monitors )
            monitor.OnOperationFinished( op );

         return op;
      }

      /// <summary>
      ///    Clears the list of <see cref="XmlFileSerializer"/>s which exceeded the defined laggy
      ///    completion time threshold as defined in <see
      ///    cref="LaggyCompletionTimeThresholdMilliseconds"/>.
      /// </summary>
      public void ClearLaggyOperations()
      {
         lock( _laggyOperations )
            _laggyOperations.Clear();
      }

      private void AddLaggyOperation( XmlFileSerializer operation )
      {
         lock( _laggyOperations )
            _laggyOperations.Add( operation );
      }

      /// <summary>
      ///    Finalizes an instance of the <see cref="SelectionSettings"/> class.
      /// </summary>
      ~SelectionSettings()
      {
         Dispose( false );
      }

      /// <summary>
      /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
      /// </summary>
      public void Dispose()
      {
         Dispose( true );
         GC.SuppressFinalize( this );
      }

      private void Dispose( bool disposing )
      {
         // Only clears data; it does not dispose the wrappers it held.
         if( disposing )
            Clear();
      }

      /// <summary>
      ///    Default value of <see cref="LaggyCompletionTimeThresholdMilliseconds"/>.
      /// </summary>
      public const uint DefaultLaggyCompletionTimeThresholdMilliseconds = 20;
   }
}
