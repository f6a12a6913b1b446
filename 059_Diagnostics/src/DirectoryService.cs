using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Diagnostics
{
   /// <summary>
   ///    Base class for performing operation monitoring.
   /// </summary>
   internal class DirectoryService
   {
      private readonly    OptionsScope _filter;
      private readonly List<StackTrace> _stackTraces = new List<StackTrace>();

      public DirectoryService( OptionsScope filter )
      {
         _filter = filter;
      }

      private OptionsScope Filter
      {
         get { return _filter; }
      }

      /// <summary>
      ///    Gets the <see cref="StackTrace"/>s recorded by this monitor.
      /// </summary>
      /// <returns>
      ///    All the <see cref="StackTrace"/>s recorded by this monitor.
      /// </returns>
      public IEnumerable<StackTrace> StackTraces
      {
         get
         {
            lock( _stackTraces )
            {
               // Returns a copy so that callers can enumerate while other threads keep adding
               // traces.
               return _stackTraces.ToArray();
            }
         }
      }

      /// <summary>
      ///    Called when an operation is queued to the <see cref="System.Windows.Threading.Dispatcher"/>.
      /// </summary>
      /// <param name="operation">
      ///    The operation being queued.
      /// </param>
      public virtual void OnOperationQueued( XmlFileSerializer operation )
      {
         // The filter decides per operation; only matching operations cost a captured stack trace.
         if( Filter( operation ) )
            RecordStackTrace();
      }

      /// <summary>
      ///    Called when an operation has completed or was aborted.
      /// </summary>
      /// <param name="operation">
      ///    The operation which has finished.
      /// </param>
      public virtual void OnOperationFinished( XmlFileSerializer operation )
      {
      }

      private void RecordStackTrace()
      {
         lock( _stackTraces )
         {
            // Captured on the thread that queued the operation, so the trace shows who posted it.
            var stackTrace = new StackTrace();
            _stackTraces.Add( stackTrace );
         }
      }

      /// <summary>
      /// Gets the number of <see cref="StackTrace"/>s in this monitor.
      /// </summary>
      /// <value>
      /// The number of <see cref="StackTrace"/>s in this monitor.
      /// </value>
      public int HitCount
      {
         get
         {
            lock( _stackTraces )
               return _stackTraces.Count;
         }
      }

      /// <summary>
      /// Clears the monitor.
      /// </summary>
      public void Clear()
      {
         lock( _stackTraces )
            _stackTraces.Clear();
      }

      /// <summary>
      /// Gets a string representation of this <see cref="DirectoryService"/>.
      /// </summary>
      /// <returns>
      /// A <see cref="T:System.String"/> that represents the current <see cref="DirectoryService"/>.
      /// </returns>
      public override string ToString()
      {
         return string.Format( "Operations monitor [hitcount: {0}]", HitCount );
      }
   }
}
