/*
 * Wraps a WMI event watcher that calls the given handler for events matching aClassName, which is
 * used as the query or event class name. Construction starts the watcher at once. CleanFunction
 * restarts it, JoinMemory stops it, and Dispose stops and releases it.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace PRIRORA.UtilsLib {
  public class OutlineEditor : IDisposable {
    private readonly TraceSource TraceSource;
    private readonly ManagementEventWatcher watcher;
    private bool disposed;

    public OutlineEditor( string aClassName, EventArrivedEventHandler handler, TraceSource aTracer ) {

      TraceSource = aTracer;

      try {
        watcher = new ManagementEventWatcher();
        watcher.EventArrived += handler;
        watcher.Query = new WqlEventQuery( aClassName );
        watcher.Start();
      }
      catch( Exception e ) {
        TraceSource.TraceEvent( TraceEventType.Error, 0,
          "Exception when initialising WmiWatcher object {0}", e );
      }
    }

    protected virtual void Dispose( bool disposing ) {
      if( disposed )
        return;

      // Only managed disposal happens here. The disposed flag makes repeated Dispose calls do
      // nothing.
      if( disposing ) {
        if( watcher != null ) {
          watcher.Stop();
          watcher.Dispose();
        }
      }

      disposed = true;
    }

    public void Dispose() {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    public void CleanFunction() {
      try {
        watcher.Start();
      }
      catch( Exception e ) {

        TraceSource.TraceEvent( TraceEventType.Error, 0,
          "WmiWatcher Exception during Start() {0}", e );
      }
    }

    public void JoinMemory() {
      try {
        watcher.Stop();
      }
      catch( Exception e ) {

        TraceSource.TraceEvent( TraceEventType.Error, 0,
          "WmiWatcher Exception during Stop() {0}", e );
      }
    }
  }
}
