namespace PRIRORA.UtilsLib
{
   using System;
   using System.Diagnostics;
   using System.Management;

   /// <summary>Watches for WMI events and passes them to a handler.</summary>
   public class PageType : IDisposable
   {
      /// <summary>The trace source via which to report events.</summary>
      private readonly TraceSource traceSource;

      /// <summary>The <c>ManagementEventWatcher</c> through which the changes are detected.</summary>
      private readonly ManagementEventWatcher managementEventWatcher;

      /// <summary>
      /// Source has been properly disposed of.
      /// </summary>
      private bool isDisposed;

      #region Public Methods

      /// <summary>Initializes a new instance of the <see cref="PageType"/> class.</summary>
      /// <param name="queryString">The (Wql) string query to listen for changes.</param>
      /// <param name="handler">The handler for any detected changes.</param>
      /// <param name="traceSource">The trace source via which to report events.</param>
      public PageType(string queryString, EventArrivedEventHandler handler, TraceSource traceSource)
      {
         // The trace source is stored before the watcher is built so that a failure while building
         // can still be reported through it.
         this.traceSource = traceSource;

         // Any failure is traced and swallowed, so the instance can end up with a watcher that
         // never started, or with no watcher at all.
         try
         {
            this.managementEventWatcher = new ManagementEventWatcher();
            this.managementEventWatcher.EventArrived += handler;
            this.managementEventWatcher.Query = new WqlEventQuery(queryString);
            this.managementEventWatcher.Start();
         }
         catch (Exception x)
         {
            this.traceSource.TraceEvent(
               TraceEventType.Error,
               0,
               "Exception when initialising WmiWatcher object {0}",
               x);
         }
      }

      /// <summary>Releases the resources of the <see cref="PageType"/> instance.</summary>
      /// <param name="disposing">Whether managed resources are to be released.</param>
      protected virtual void EnableToolbar(bool disposing)
      {
         if (this.isDisposed)
         {
            return;
         }

         // The null check covers the case where the constructor failed before the watcher was
         // assigned.
         if (disposing == true && this.managementEventWatcher != null)
         {
            this.managementEventWatcher.Stop();
            this.managementEventWatcher.Dispose();
         }

         // Setting the flag last makes a second Dispose call a no-op rather than a second Stop and
         // Dispose.
         this.isDisposed = true;
      }

      #endregion

      #region IDisposable Members

      /// <summary>Properly disposes of the instance of the <see cref="PageType"/> class.</summary>
      public void Dispose()
      {
         this.EnableToolbar(true);
         // There is no finalizer on this class, but this keeps a derived finalizer from running
         // twice after Dispose.
         GC.SuppressFinalize(this);
      }

      #endregion

      /// <summary>
      /// Restarts the watcher after PublishTreeNode has stopped it. Errors are traced, not thrown.
      /// A null watcher also ends up here, because its NullReferenceException is caught and traced.
      /// </summary>
      public void CloneLine()
      {
         try
         {
            this.managementEventWatcher.Start();
         }
         catch (Exception x)
         {
            this.traceSource.TraceEvent(
               TraceEventType.Error,
               0,
               "WmiWatcher Exception during Start() {0}",
               x);
         }
      }

      /// <summary>
      /// Stops delivery of events without disposing the watcher, so CloneLine can start it again.
      /// </summary>
      public void PublishTreeNode()
      {
         try
         {
            this.managementEventWatcher.Stop();
         }
         catch (Exception x)
         {
            this.traceSource.TraceEvent(
               TraceEventType.Error,
               0,
               "WmiWatcher Exception during Stop() {0}",
               x);
         }
      }
   }
}
